/*
 * Maps a fixed array of UI toggles to 1-based column numbers, where toggle i stands for column i +
 * 1. SetColumnList turns every toggle off and then switches on the listed columns, ignoring
 * numbers outside 1 to the toggle count; GetColumnList reads the columns back in ascending order.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace M3_LevelEditor
{
    public class M3_EditorColumnsListProvider : MonoBehaviour
    {
        [SerializeField] private Toggle[] m_toggles;

        public void SetColumnList(List<int> columns)
        {
            foreach (var toggle in m_toggles)
            {
                toggle.isOn = false;
            }

            foreach (var column in columns)
            {
                // Column 3, for example, switches on m_toggles[2].
                var index = column - 1;
                if (index >= 0 && index < m_toggles.Length)
                {
                    m_toggles[index].isOn = true;
                }
            }
        }

        public List<int> GetColumnList()
        {
            var columns = new List<int>();
            for (int i = 0; i < m_toggles.Length; i++)
            {
                if (m_toggles[i].isOn)
                {
                    columns.Add(i + 1);
                }
            }
            return columns;
        }
    }
}
