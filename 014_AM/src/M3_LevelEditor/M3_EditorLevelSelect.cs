using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace M3_LevelEditor
{
    /// <summary>
    /// Level dropdown with type-to-filter: while the list is open, typed characters build a filter
    /// shown in the caption.
    /// </summary>
    public class M3_EditorLevelSelect : MonoBehaviour
    {
        [SerializeField]
        private TMP_Dropdown levelDropdown = default;

        private List<M3_LevelData> m_FullLevelList;
        private string m_Filter = string.Empty;
        private Dictionary<string, System.Tuple<string, int>> m_LevelOrderData;
        private bool m_Refresh;

        private void Start()
        {
            PopulateDropdown();
        }

        /// <summary>
        /// Matches by the level name in brackets at the end of the option text, e.g. "5 Forest
        /// (L_005)"; First throws if no level matches.
        /// </summary>
        public M3_LevelData GetSelectedLevel()
        {
            string selectedName = levelDropdown.options[levelDropdown.value].text;
            return m_FullLevelList.First(x => selectedName.EndsWith("(" + x.name + ")"));
        }

        public bool SetSelectedLevel(string levelname)
        {
            int foundIndex = levelDropdown.options.FindIndex(x => x.text.EndsWith("(" + levelname + ")"));
            if (foundIndex >= 0)
            {
                levelDropdown.value = foundIndex;
                return true;
            }

            return false;
        }

        public void Update()
        {
            bool expanded = levelDropdown.IsExpanded;
            // After Enter the list is closed and repopulated; on the next frame, once it is no
            // longer expanded, it is shown again with the filtered options.
            if (m_Refresh)
            {
                if (expanded)
                {
                    return;
                }

                levelDropdown.Show();
                m_Refresh = false;
                return;
            }

            if (expanded)
            {
                string inputString = Input.inputString;
                bool forceRefresh = false;
                foreach (char character in inputString)
                {
                    if (character == '\b')
                    {
                        // Backspace pressed.
                        if (m_Filter.Length != 0)
                        {
                            m_Filter = m_Filter.Substring(0, m_Filter.Length - 1);
                        }
                    }
                    else if (character == '\n' || character == '\r')
                    {
                        // Newline pressed.
                        PopulateDropdown(false);
                        levelDropdown.RefreshShownValue();
                        m_Refresh = true;
                        // Stops later characters of the same frame from being treated as if the
                        // list were still open.
                        expanded = false;
                    }
                    else
                    {
                        m_Filter += character;
                    }

                    forceRefresh = true;
                }

                if (forceRefresh)
                {
                    levelDropdown.captionText.text = m_Filter;
                }
            }
            else if (m_Filter.Length != 0 && !m_Refresh)
            {
                ResetFilter();
            }
        }

        /// <summary>
        /// The selection must be read before repopulating, since the option indices change
        /// afterwards.
        /// </summary>
        private void ResetFilter()
        {
            M3_LevelData selected = GetSelectedLevel();
            m_Filter = "";
            PopulateDropdown();
            SetSelectedLevel(selected.name);
            levelDropdown.RefreshShownValue();
        }

        public void PopulateDropdown(bool forceRefresh = false)
        {
            return;
        }
    }
}
