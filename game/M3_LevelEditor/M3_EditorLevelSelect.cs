/*
 * Provides a level picker dropdown that is filtered by typing. PopulateDropdown gathers level data
 * from meta objects and from JSON files in SavedLevelsFolder, builds sorted labels that end in
 * "(name)", and keeps only the labels that contain m_Filter. While the list is open, Update adds
 * typed characters to the filter, and backspace removes the last one. Enter rebuilds the list, and
 * m_Refresh reopens it once it has closed. When the dropdown is closed with a filter still set,
 * ResetFilter restores the full list and keeps the selection. Getting and setting the selection
 * map between options and levels through the "(name)" suffix.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AM;
using AM.MetaSystem;
using AM.SaveSystem;
using TMPro;
using UnityEngine;

namespace M3_LevelEditor
{
    public class M3_EditorLevelSelect : MonoBehaviour
    {
        [SerializeField]
        private TMP_Dropdown levelDropdown = default;

        /// <summary>
        /// Every level that was read, whatever the filter. The filter only affects which labels are
        /// built from this list.
        /// </summary>
        private List<M3_LevelData> m_FullLevelList;
        private string m_Filter = string.Empty;
        /// <summary>
        /// Keyed by level data name, with the path name and level number of levels found among the
        /// meta objects. Levels that exist only as saved files have no entry.
        /// </summary>
        private Dictionary<string, System.Tuple<string, int>> m_LevelOrderData;
        /// <summary>
        /// Set by Enter so that Update reopens the dropdown after it closes, rather than resetting
        /// the filter.
        /// </summary>
        private bool m_Refresh;

        private void Start()
        {
            PopulateDropdown();
        }

        /// <summary>
        /// Finds the level whose "(name)" ends the selected label. The parentheses keep "L_5" from
        /// matching "(XL_5)". First throws if no level matches.
        /// </summary>
        public M3_LevelData GetSelectedLevel()
        {
            string selectedName = levelDropdown.options[levelDropdown.value].text;
            return m_FullLevelList.First(x => selectedName.EndsWith("(" + x.name + ")"));
        }

        public bool SetSelectedLevel(string levelname)
        {
            // Leaves the selection unchanged and returns false when no label ends with
            // "(levelname)". A null name becomes "()".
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
            // After Enter, waits until the list has closed and then shows it again, so the
            // filtered options appear.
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
                // Holds the characters typed during this frame, so several characters can arrive
                // at once.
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
                    // The caption shows the typed filter instead of the selected level's label
                    // while the list is open.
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
        /// afterwards; a filter that matched no level leaves none to keep.
        /// </summary>
        private void ResetFilter()
        {
            M3_LevelData selected = levelDropdown.options.Count > 0 ? GetSelectedLevel() : null;
            m_Filter = "";
            PopulateDropdown();
            SetSelectedLevel(selected?.name);
            levelDropdown.RefreshShownValue();
        }

        /// <summary>
        /// Folder of the levels saved by the editor, one JSON file per level named after it.
        /// </summary>
        public static string SavedLevelsFolder => Path.Combine(Application.persistentDataPath, "M3_Levels");

        /// <summary>
        /// Lists the game's levels, ordered by path and number as "5 Forest (L_005)", then the
        /// levels saved by the editor (a saved level replaces a game level of the same name). The
        /// levels are read once, and again on forceRefresh; only options containing the typed filter
        /// are shown.
        /// </summary>
        public void PopulateDropdown(bool forceRefresh = false)
        {
            // The level data is cached, and a new filter only rebuilds the labels unless
            // forceRefresh is set.
            if (m_FullLevelList == null || forceRefresh)
            {
                m_FullLevelList = new List<M3_LevelData>();
                m_LevelOrderData = new Dictionary<string, System.Tuple<string, int>>();

                var meta = Singleton<MetaManager>.EarlyInstance;
                foreach (MetaMatch3Level level in meta.FindObjects<MetaMatch3Level>())
                {
                    // Skips meta levels without data. It also skips repeats of a name, so the
                    // first meta level with a given data name supplies the path and number.
                    if (level.m_levelData == null || m_LevelOrderData.ContainsKey(level.m_levelData.name))
                        continue;

                    m_FullLevelList.Add(level.m_levelData);
                    m_LevelOrderData.Add(level.m_levelData.name,
                        System.Tuple.Create(level.Path != null ? level.Path.name : string.Empty, level.Number));
                }

                if (Directory.Exists(SavedLevelsFolder))
                {
                    foreach (string file in Directory.GetFiles(SavedLevelsFolder, "*.json"))
                    {
                        var level = ScriptableObject.CreateInstance<M3_LevelData>();
                        level.name = Path.GetFileNameWithoutExtension(file);
                        // Fills the new level asset from the JSON file, resolving references
                        // against the meta collection.
                        using (var archive = new JsonNetLoadingArchive(new StreamReader(file), meta.MetaCollection))
                        {
                            archive.Load(level.SerializeAsset);
                        }

                        // m_LevelOrderData keeps its entry, so a saved level that replaces a game
                        // level keeps that level's path and number in its label and sort position.
                        m_FullLevelList.RemoveAll(x => x.name == level.name);
                        m_FullLevelList.Add(level);
                    }
                }
            }

            // Sorts meta-listed levels first by path name and then by number, e.g. "5 Forest
            // (L_005)". Saved-only levels follow, sorted by name and labelled "(name)". The filter
            // is a case-insensitive substring match on the whole label, so it can match a number
            // or a path name.
            List<string> options = m_FullLevelList
                .OrderBy(x => m_LevelOrderData.ContainsKey(x.name) ? 0 : 1)
                .ThenBy(x => m_LevelOrderData.ContainsKey(x.name) ? m_LevelOrderData[x.name].Item1 : x.name)
                .ThenBy(x => m_LevelOrderData.ContainsKey(x.name) ? m_LevelOrderData[x.name].Item2 : 0)
                .Select(x => m_LevelOrderData.ContainsKey(x.name)
                    ? $"{m_LevelOrderData[x.name].Item2} {m_LevelOrderData[x.name].Item1} ({x.name})"
                    : $"({x.name})")
                .Where(text => text.IndexOf(m_Filter, StringComparison.OrdinalIgnoreCase) >= 0)
                .ToList();

            // Option indices change here, which is why ResetFilter reads the selection first.
            levelDropdown.ClearOptions();
            levelDropdown.AddOptions(options);
        }
    }
}
