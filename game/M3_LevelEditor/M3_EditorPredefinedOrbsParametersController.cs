/*
 * Edits the predefined orbs, the colours set per column and row ahead of play. They are held in a
 * flat row-major list, m_predefinedOrbsColors, with m_columns entries per row, row 0 at the top
 * and -1 for an empty cell. RevertLevelParameters builds the list from the level's per-column
 * lists, and GetPredefinedOrbsList turns it back into them. RefreshView makes the number of orb
 * objects under the grid equal to the list length and tints each one. A click or drag writes
 * m_levelEditor.LastSelectedColor into the cell at the orb's sibling index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace M3_LevelEditor
{
    public class M3_EditorPredefinedOrbsParametersController : MonoBehaviour
    {
        /// <summary>
        /// Indexed by colour value + 1, so m_colors[0] is the colour of an empty (-1) cell.
        /// </summary>
        [SerializeField] private Color[] m_colors;

        [SerializeField] private GridLayoutGroup m_orbsParent;
        [SerializeField] private M3_LevelEditor m_levelEditor;
        [SerializeField] private M3_EditorPredefinedOrb m_predefOrbPrefab;

        /// <summary>
        /// Stays null until RevertLevelParameters or AddRow creates it.
        /// </summary>
        private List<int> m_predefinedOrbsColors = null;
		private int m_columns;

        public void RevertLevelParameters(M3_LevelLoader loader)
        {
            List<M3_LevelData.PredefinedOrbColorsList> predefinedColorsLists = loader.Match3Level.m_levelData.m_predefinedOrbs;

            // The row count is the longest column. With columns of 2 and 4 colours there are 4
            // rows, and the shorter column's cells below its end stay -1.
            int maxRows = predefinedColorsLists.IsNullOrEmpty()
                ? 0
                : predefinedColorsLists.Max(x => x.Colors.Count);

            // столбцов как в уровне
            m_columns = loader.Match3Level.BoardSize.x;
            m_orbsParent.constraintCount = m_columns;

            // -1 для обозначения None
            m_predefinedOrbsColors = Enumerable.Repeat(-1, m_columns * maxRows).ToList();
            foreach (M3_LevelData.PredefinedOrbColorsList predefColorsList in predefinedColorsLists)
            {
                for (int rowColorIndex = 0; rowColorIndex < predefColorsList.Colors.Count; rowColorIndex++)
                {
                    // Row r of column c lands at r * m_columns + c; with 9 columns, column 2, row
                    // 1 is index 11. A Column of m_columns or more would land in the next row or
                    // past the end.
                    m_predefinedOrbsColors[rowColorIndex * m_columns + predefColorsList.Column] = predefColorsList.Colors[rowColorIndex];
                }
            }

            RefreshView();
        }
        
        //Если изменить количество столбцов, этот метод перестраивает внешний вид и размещает орбы соответственно новой сетке
        public void RefreshColumnCount()
        {
            // Only the width changes. The stored list is not rearranged, so its values flow into
            // the new width: 18 values in 9 columns make 2 rows, and in 6 columns they make 3.
            m_columns = m_levelEditor.BoardSize.x;
            
            m_orbsParent.constraintCount = m_columns; // просто устанавливает сколько ячеек поместится в одной строке
        }
        
        //Метод добавляет строку орбов в начало списка орбов, тем самым создавая визуальное добавление новой строки сверху
        public void AddRow()
        {
            if (m_predefinedOrbsColors is null)
                m_predefinedOrbsColors = new List<int>();
            
            // Добавляем новую строку в начало
            m_predefinedOrbsColors.InsertRange(0, Enumerable.Repeat(-1, m_columns));
            
            // Обновляем UI
            RefreshView();
        }
        
        //Метод убирает строку орбов сверху
        public void RemoveRow()
        {
            if (m_predefinedOrbsColors is null)
                return;

            // If less than one full row remains, for example after the width grew, everything is
            // cleared.
            if (m_predefinedOrbsColors.Count < m_columns)
                m_predefinedOrbsColors.Clear();
            else
                // Удаляем верхнюю строку
                m_predefinedOrbsColors.RemoveRange(0, m_columns);

            // Обновляем UI
            RefreshView();
        }

        public void Clear()
        {
            m_predefinedOrbsColors.Clear();
            RefreshView();
        }

        // Обновление внешнего вида орбов
        private void RefreshView()
        {
            // Orbs already under the grid are reused, and their hierarchy order is taken as the
            // list index.
            List<M3_EditorPredefinedOrb> m_predefOrbs = m_orbsParent.GetComponentsInChildren<M3_EditorPredefinedOrb>()?.ToList() ?? new List<M3_EditorPredefinedOrb>();
            
            // Добавление новых
            while (m_predefOrbs.Count < m_predefinedOrbsColors.Count)
            {
                M3_EditorPredefinedOrb newInputField = Instantiate(m_predefOrbPrefab, m_orbsParent.transform);
                newInputField.OnEditorPredefinedOrbPointerDown.AddListener(OnOrbPointerDown);
                m_predefOrbs.Add(newInputField);
            }
            // Удаление лишних
            if (m_predefOrbs.Count > m_predefinedOrbsColors.Count)
            {
                int delta = m_predefOrbs.Count - m_predefinedOrbsColors.Count;
                // Orbs past the list length are destroyed, so the orb with sibling index i keeps
                // matching list entry i.
                for (int i = m_predefinedOrbsColors.Count; i < m_predefOrbs.Count; i++)
                {
                    Destroy(m_predefOrbs[i].gameObject);
                }
                m_predefOrbs.RemoveRange(m_predefinedOrbsColors.Count, delta);
            }

            for (int i = 0; i < m_predefOrbs.Count; i++)
            {
                // A value outside -1 to m_colors.Length - 2 is logged and reset to -1. With 6
                // colours, a value of 5 would need m_colors[6], so it becomes empty.
                if (m_predefinedOrbsColors[i] + 1 >= m_colors.Length || m_predefinedOrbsColors[i] + 1 < 0)
                {
                    Debug.LogError($"incorrect predefined orb color {m_predefinedOrbsColors[i]}");
                    m_predefinedOrbsColors[i] = -1;
                }
                m_predefOrbs[i].SetImageColor(m_colors[m_predefinedOrbsColors[i] + 1]);
            }
        }

        // Метод выбора цвета
        private void OnOrbPointerDown(M3_EditorPredefinedOrb orb)
        {
            // Only orbs inside the grid are handled, and the sibling index gives the list
            // position.
            if (orb.transform.IsChildOf(m_orbsParent.transform))
            {
                m_predefinedOrbsColors[orb.transform.GetSiblingIndex()] = m_levelEditor.LastSelectedColor;
                orb.SetImageColor(m_colors[m_levelEditor.LastSelectedColor + 1]);
            }
        }

        // Получить PredefinedOrbColorsList с точки зрения структуры данных
        public List<M3_LevelData.PredefinedOrbColorsList> GetPredefinedOrbsList()
        {
            // Returns one list per column, with that column's colours from top to bottom. For
            // example, 2 columns and [0, 1, -1, 3] give column 0 [0, -1] and column 1 [1, 3].
            // Empty cells are kept as -1, and an empty or null list gives no columns.
            List<M3_LevelData.PredefinedOrbColorsList> result = new List<M3_LevelData.PredefinedOrbColorsList>();

            if (m_predefinedOrbsColors.IsNullOrEmpty())
                return result;

            for (int i = 0; i < m_columns; i++)
            {
                result.Add(new M3_LevelData.PredefinedOrbColorsList(i));
            }

            for (int i = 0; i < m_predefinedOrbsColors.Count; i++)
            {
                result[i % m_columns].Colors.Add(m_predefinedOrbsColors[i]);
            }

            return result;
        }
    }
}
