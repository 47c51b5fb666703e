/*
 * Describes one daily-challenge theme: its task, its visuals and its challenge level path, along
 * with the level templates picked for the current run. Use marks the variant as used and fills
 * those templates. On the first use it takes the predefined levels; otherwise it picks at random
 * among eligible main-path and challenge-path levels. GetLevel then builds a new level object from
 * the template at a given index, and MetaDailyChallenge relies on IsUnlocked, UsedUp and
 * ClearUsedUpStatus to choose among variants.
 */
using System.Collections.Generic;
using System.Linq;
using AM;
using AM.Extensions;
using AM.LazySystem;
using AM.LocaleSystem;
using AM.MetaSystem;
using AM.Utils;
using AM.Workbook;
using JetBrains.Annotations;
using UnityEngine;

namespace MetaModel
{
    [WorkbookLoad("DailyChallengeVariant")]
    [WorkbookAssetPath("DailyChallengeVariant")]
    public class MetaDailyChallengeVariant : MetaObject
    {
        [SerializeField]
        private LocaleString m_displayName;

        [SerializeField]
        private int m_unlockAfterLevelNumber;

        [SerializeField]
        private MetaMatch3Task m_match3Task;

        [SerializeField]
        private LazySprite m_icon;

        [WorkbookAlias("Material")]
        public Material m_material;

        [SerializeField]
        private LazyPrefab m_backgroundPrefab;

        [SerializeField]
        [NotNull]
        private MetaLevelPath m_challengeLevelPath;

        [SerializeField]
        private MetaMatch3Level[] m_predefinedFirstLevels;

        [MetaData]
        private bool m_usedUp;

        [MetaData]
        private int m_useCount;

        [MetaData]
        private MetaMatch3Level[] m_currentTemplates;

        public bool UsedUp => m_usedUp;

        public MetaMatch3Task MetaMatch3Task => m_match3Task;

        public LocaleString DisplayName => m_displayName;

        public LazySprite Icon => m_icon;

        public bool IsUnlocked()
        {
            // Unlocked only once the main path's current level number is strictly above the
            // threshold.
            return MetaLevelPath.MainPath.CurrLevelNumber > m_unlockAfterLevelNumber;
        }

        public void Use()
        {
            m_usedUp = true;
            m_useCount++;
            m_currentTemplates = null;
            // Predefined levels are used only on the first use and only when their count equals
            // the challenge's LevelCount exactly; otherwise the templates are drawn at random.
            if (m_useCount == 1 && m_predefinedFirstLevels != null && m_predefinedFirstLevels.Length == Singleton<MetaDailyChallengeManager>.EarlyInstance.Object.LevelCount)
            {
                m_currentTemplates = m_predefinedFirstLevels;
            }
            else
            {
                PrepareRandomLevels();
            }
        }

        public void ClearUsedUpStatus()
        {
            m_usedUp = false;
        }

        public MetaMatch3Level GetLevel(int levelNumber)
        {
            if (levelNumber < 0 || levelNumber >= m_currentTemplates.Length)
            {
                Debug.LogError("DChV - tried to get level with incorrect level number");
                return null;
            }
            // Builds a new level on each call; it is numbered 1-based on the variant's challenge
            // path and uses the template's level data and the variant's background.
            MetaMatch3Level obj = ScriptableObject.CreateInstance<MetaMatch3Level>();
            obj.m_number = levelNumber + 1;
            obj.m_path = m_challengeLevelPath;
            obj.m_levelData = m_currentTemplates[levelNumber].m_levelData;
            obj.m_background = m_backgroundPrefab;
            obj.m_levelData.m_allowDragonSpecialOrbCreation = true;
            return obj;
        }

        private void PrepareRandomLevels()
        {
            MetaDailyChallenge mdc = Singleton<MetaDailyChallengeManager>.EarlyInstance.Object;
            // For example, with MainPathIncludeFrom 10, current main level 50 and an offset of 5,
            // main-path levels 11 to 44 are eligible.
            List<MetaMatch3Level> list = MetaLevelPath.MainPath.Levels.FindAll((MetaMatch3Level x) => x.m_number > mdc.MainPathIncludeFrom && x.m_number < MetaLevelPath.MainPath.CurrLevelNumber - mdc.MainPathOffsetFromCurrent);
            list.AddRange(m_challengeLevelPath.Levels);
            // Each candidate's runtime state is prepared before its task count is read. Levels
            // with no goal of this variant's task type are dropped, and so are booster tutorial
            // levels.
            list.RemoveAll(delegate(MetaMatch3Level x)
            {
                x.PrepareRuntimeState();
                return x.GetTaskInitialCount(m_match3Task.m_taskType) <= 0 || x.IsBoosterTutorialLevel;
            });
            // Candidates are sorted by TargetWinRatio, highest first, and grouped with a group
            // size of ceil(count / LevelCount). For example, 23 levels and 5 slots give a group
            // size of 5, and each slot gets one random level from its group.
            list = list.OrderByDescending((MetaMatch3Level x) => x.TargetWinRatio).ToList();
            List<IEnumerable<MetaMatch3Level>> groups = (from x in list.Clump(Mathf.CeilToInt((float)list.Count / (float)mdc.LevelCount))
                select x).ToList();
            // For example, 8 levels and 5 slots give a group size of 2 and only 4 groups, so one
            // slot is filled with a random level from the whole list, which may repeat an earlier
            // pick.
            int missingCount = mdc.LevelCount - groups.Count;
            if (missingCount > 0)
            {
                Debug.LogError("DailyChallengeVariant " + base.name + " - not enough levels");
            }
            m_currentTemplates = new MetaMatch3Level[mdc.LevelCount];
            for (int i = 0; i < groups.Count; i++)
            {
                m_currentTemplates[i] = groups[i].RandomShuffle().First();
            }
            for (int j = 0; j < missingCount; j++)
            {
                if (list.Count > 0)
                {
                    m_currentTemplates[groups.Count + j] = list.RandomShuffle().First();
                }
                else
                {
                    // When no level is eligible at all, a fixed main-path level fills the slot.
                    m_currentTemplates[groups.Count + j] = MetaLevelPath.MainPath.Levels[16];
                }
            }
        }
    }
}
