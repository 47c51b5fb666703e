/*
 * Lets a level's game parameters be edited through UI controls: the move count, the endless flag,
 * three task slots with their counts, and the difficulty. Start fills the task and difficulty
 * dropdowns from the MetaManager's objects. RevertLevelParameters copies a loaded level into the
 * controls, and the Get methods read the edited values back. A task dropdown's value is an index
 * into the name-sorted tasks list, so that list must be filled before RevertLevelParameters or
 * GetTaskList runs. While the component lives, MetaManager.EditorDisableSave is held at true, and
 * the earlier value is put back when it is destroyed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AM;
using AM.MetaSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace M3_LevelEditor
{
    public class M3_EditorGameParametersController : MonoBehaviour
    {
        [SerializeField]
        private InputField m_moves = default;

        [SerializeField]
        private Toggle m_isEndlessLevel = default;

        [SerializeField] private string LevelPathsAssetPath =
            "Assets/_Bundles/Meta/MetaObjects/LevelPath";

        [SerializeField] private string LevelTasksAssetPath =
            "Assets/_Bundles/Meta/MetaObjects/Match3Task";

        [SerializeField]
        private List<Dropdown> m_tasksDropdowns = default;

        [SerializeField]
        private List<InputField> m_tasksCount = default;

        [SerializeField]
        private Dropdown m_difficultyDropdown = default;

        private List<MetaLevelPath> paths;
        /// <summary>
        /// Tasks sorted by name. Dropdown value i selects tasks[i], and value tasks.Count is the
        /// trailing "-" option, meaning no task.
        /// </summary>
        private List<MetaMatch3Task> tasks;

        /// <summary>
        /// Keeps the EditorDisableSave value seen in Awake so that OnDestroy can restore it instead
        /// of leaving saving disabled.
        /// </summary>
        private bool disableSaveToRevert;
        private void Awake()
        {
            disableSaveToRevert = MetaManager.EditorDisableSave;
            MetaManager.EditorDisableSave = true;
        }

        private void OnDestroy()
        {
            MetaManager.EditorDisableSave = disableSaveToRevert;
        }

        private void Start()
        {
            PopulateDropdowns();
        }

        /// <summary>
        /// The three task slots are written at fixed indices 0 to 2, so m_tasksDropdowns and
        /// m_tasksCount need at least three entries each. A task that is not in the tasks list
        /// selects the "-" option.
        /// </summary>
        public void RevertLevelParameters(M3_LevelLoader loader)
        {
            m_moves.text = loader.Match3Level.MovesCount.ToString();
            m_isEndlessLevel.isOn = loader.Match3Level.IsEndlessLevel;
            int taskIndex = GetDropdownIndexFromTask(loader.Match3Level.m_levelData.m_task1);
            m_tasksDropdowns[0].value = taskIndex;
            taskIndex = GetDropdownIndexFromTask(loader.Match3Level.m_levelData.m_task2);
            m_tasksDropdowns[1].value = taskIndex;
            taskIndex = GetDropdownIndexFromTask(loader.Match3Level.m_levelData.m_task3);
            m_tasksDropdowns[2].value = taskIndex;
            m_tasksCount[0].text = loader.Match3Level.m_levelData.m_task1Count.ToString();
            m_tasksCount[1].text = loader.Match3Level.m_levelData.m_task2Count.ToString();
            m_tasksCount[2].text = loader.Match3Level.m_levelData.m_task3Count.ToString();
            // The enum's integer value is used as the option index. This only lines up when the
            // difficulty values run 0, 1, 2 in the same order in which Enum.GetNames listed them.
            m_difficultyDropdown.value = (int)loader.Match3Level.Difficulty;
        }

        public int GetMoves()
        {
            // Text that does not parse gives -1.
            return GetIntFromInputField(m_moves);
        }

        public bool IsEndlessLevel()
        {
            return m_isEndlessLevel.isOn;
        }

        /// <summary>
        /// Returns one entry per dropdown, in dropdown order. With 5 tasks, values 0 to 4 give
        /// tasks[0] to tasks[4], while value 5 (the "-" option) or any other out-of-range value
        /// gives null.
        /// </summary>
        public List<MetaMatch3Task> GetTaskList()
        {
            List<MetaMatch3Task> currentTasks = new List<MetaMatch3Task>(m_tasksDropdowns.Count);
            foreach (Dropdown dropdown in m_tasksDropdowns)
            {
                if (dropdown.value >= 0 && dropdown.value < tasks.Count)
                {
                    currentTasks.Add(tasks[dropdown.value]);
                }
                else
                {
                    currentTasks.Add(null);
                }
            }

            return currentTasks;
        }

        /// <summary>
        /// Counts come back in field order, and an empty or non-numeric field gives -1.
        /// </summary>
        public List<int> GetTaskCountList()
        {
            List<int> taskCounts = new List<int>(m_tasksCount.Count);
            foreach (InputField inputField in m_tasksCount)
            {
                taskCounts.Add(GetIntFromInputField(inputField));
            }

            return taskCounts;
        }

        public MetaMatch3LevelDifficulty GetLevelDifficulty()
        {
            return (MetaMatch3LevelDifficulty)m_difficultyDropdown.value;
        }

        /// <summary>
        /// Fills the task dropdowns with the game's tasks plus a last "-" option for no task
        /// (index tasks.Count), and the difficulty dropdown with the difficulty names in enum order.
        /// </summary>
        private void PopulateDropdowns()
        {
            var meta = Singleton<MetaManager>.EarlyInstance;
            paths = meta.FindObjects<MetaLevelPath>().OrderBy(x => x.name).ToList();
            tasks = meta.FindObjects<MetaMatch3Task>().OrderBy(x => x.name).ToList();

            List<string> taskOptions = tasks.Select(x => x.name).ToList();
            // The "-" option sits at index tasks.Count, the same index that
            // GetDropdownIndexFromTask falls back to and that GetTaskList turns into null.
            taskOptions.Add("-");
            foreach (Dropdown dropdown in m_tasksDropdowns)
            {
                dropdown.ClearOptions();
                dropdown.AddOptions(taskOptions);
            }

            m_difficultyDropdown.ClearOptions();
            m_difficultyDropdown.AddOptions(Enum.GetNames(typeof(MetaMatch3LevelDifficulty)).ToList());
        }

        /// <summary>
        /// Returns -1 for text that int.TryParse rejects, such as "" or "12a".
        /// </summary>
        private int GetIntFromInputField(InputField field)
        {
            if (int.TryParse(field.text, out int parsedInt))
            {
                return parsedInt;
            }

            return -1;
        }

        /// <summary>
        /// Looks the task up with ==. With tasks [A, B, C], task B gives 1, while null or a task
        /// not in the list gives 3, the "-" option.
        /// </summary>
        private int GetDropdownIndexFromTask(MetaMatch3Task task)
        {
            int defaultValue = tasks.Count;
            int foundIndex = tasks.FindIndex(x => x == task);
            if (foundIndex >= 0)
            {
                defaultValue = foundIndex;
            }

            return defaultValue;
        }
    }
}
