/*
 * Represents one path of match-3 levels, loaded from the LevelPaths workbook, with its rewards,
 * prize and unlock quests. At meta awake it collects the levels whose path is this one, sorted by
 * number. At meta start it computes the current level number and recomputes it whenever any of
 * those levels' Finished property changes; it also ties Locked to each unlock quest's state. A
 * static awake pass stores the single Main path in MainPath and throws if there are several. The
 * saved fields keep the prize claim, the consecutive losses and the booster suggestion.
 */
using AM.MetaSystem;
using System;
using System.Linq;
using System.Collections.Generic;
using JetBrains.Annotations;
using AM.LocaleSystem;
using MetaModel;
using UnityEngine;
using UniRx;
using Workbook = AM.Workbook;

[Workbook.WorkbookLoad("LevelPaths")]
[Workbook.WorkbookAssetPath("LevelPath")]
public class MetaLevelPath : MetaObject
{
    public static MetaLevelPath MainPath { get; private set; }
    public float CurrCoinsMultiplier { get; set; } = 1f;

    [Workbook.WorkbookAlias("PathType")] public MetaLevelPathType m_pathType;

    [Workbook.WorkbookAlias("DisplayName")]
    public LocaleString m_displayName;

    [SerializeField]
    [Workbook.WorkbookAlias("CoinsReward")]
    private int m_coinsReward;

    [Workbook.WorkbookAlias("FlamesReward")]
    public int m_flamesReward;

    [Workbook.WorkbookAlias("PredefinedDragon")]
    public MetaNPC m_predefinedDragon;

    [Workbook.WorkbookAlias("Prize")] public MetaProduct m_prize;

    [Workbook.WorkbookAlias("Unlock Quests")]
    public MetaQuest[] m_unlockQuests;

    /// <summary>
    /// True if this path's prize has been claimed
    /// </summary>
    [MetaData(false)] private bool m_prizeClaimed;

    [MetaData] private int m_consecutiveLoses;

    [MetaData] private bool m_suggestedBoosterLastTime;

    private bool m_locked = true;

    [SerializeField] private int m_currLevelNumber = -1;

    private List<MetaMatch3Level> m_levels;

    [SerializeField] [CanBeNull] private MetaProduct m_exploreCost;

    private List<MetaLink> m_levelRewards;

    public int BonusCoinsReward { get; set; } = 0;
    /// <summary>
    /// The reward is scaled and truncated, and BonusCoinsReward is not added. For example, 15 coins
    /// with a multiplier of 1.5 gives 22.5, which becomes 22.
    /// </summary>
    public int CoinsReward => (int)(m_coinsReward * CurrCoinsMultiplier);

    public bool Locked => EvaluateDependent(ref m_locked,
        () => m_pathType != MetaLevelPathType.Main && m_unlockQuests != null &&
              !m_unlockQuests.All(q => q.IsDone || q.IsFinished));

    /// <summary>
    /// The level number is 1-based and goes one past the last level when all are finished. For
    /// example, with 3 levels all finished the number is 4, the index is 3, and 3 &gt;= 3 makes the
    /// path finished.
    /// </summary>
    public bool IsFinished => CurrLevelIdx >= m_levels.Count;

    public bool PrizeClaimed
    {
        get => m_prizeClaimed;
        set => m_prizeClaimed = value;
    }

    public MetaLevelPathType PathType => m_pathType;

    public LocaleString DisplayName => m_displayName;

    public MetaNPC PredefinedDragon => m_predefinedDragon;

    public MetaProduct Prize => m_prize;

    public MetaMatch3Level CurrLevel
    {
        get
        {
            // Null both before the number is computed (it starts at -1, so the index is -2) and
            // after the last level is finished.
            if (CurrLevelIdx < 0 || CurrLevelIdx >= m_levels.Count)
                return null;

            return m_levels[CurrLevelIdx];
        }
    }

    public int CurrLevelNumber => m_currLevelNumber;

    public MetaMatch3LevelDifficulty CurrLevelDifficulty => !CurrLevel ? MetaMatch3LevelDifficulty.Normal : CurrLevel.Difficulty;

    private int CurrLevelIdx => CurrLevelNumber - 1;

    public MetaMatch3Level LastPathLevel => m_levels.Count > 0 ? m_levels[m_levels.Count - 1] : null;

    public List<MetaMatch3Level> Levels => m_levels;

    public int PathLevelCount
    {
        get
        {
            if (m_levels is null)
            {
                Debug.LogError($"Levels is null in path {m_displayName}");
                return 0;
            }

            return m_levels.Count;
        }
    }

    public int ConsecutiveLoses
    {
        get => m_consecutiveLoses;
        set => PropertySetter(ref m_consecutiveLoses, value, MetaProperties.ConsecutiveLoses);
    }

    public bool SuggestedBooster
    {
        get => m_suggestedBoosterLastTime;
        set => PropertySetter(ref m_suggestedBoosterLastTime, value, MetaProperties.SuggestedBooster);
    }

    [CanBeNull]
    public MetaProduct ExploreCost => m_exploreCost;

    protected static void MetaStaticAwake()
    {
        var all = MetaManager.EarlyInstance.FindObjects<MetaLevelPath>();
        var mainGroups = all.GroupBy(r => r.m_pathType);
        foreach (var group in mainGroups)
        {
            if (group.Key == MetaLevelPathType.Main)
            {
                // Paths of other types may appear any number of times; only Main must be unique.
                if (group.Count() > 1)
                {
                    throw new ArgumentException($"Found {group.Count()} MetaLevelPathType of type '{group.Key}'!");
                }
                MainPath = group.FirstOrDefault();
            }
        }
    }

    protected virtual void MetaAwake()
    {
        m_levels =
            MetaManager.EarlyInstance.FindObjects<MetaMatch3Level>()
            .Where(l => l.m_path == this)
            .OrderBy(l => l.m_number)
            .ToList();
    }

    private void UpdateCurrentLevel()
    {
        // Recomputes from scratch each time. For example, if levels 1 and 2 are finished and level
        // 3 is not, the number ends at 3.
        m_currLevelNumber = 1;

        foreach (var level in m_levels)
        {
            if (!level.Finished)
                break;

            m_currLevelNumber += 1;
        }
    }

    protected virtual void MetaStart()
    {
        UpdateCurrentLevel();

        foreach (var level in m_levels)
            MetaDispatcher.AddObjectPropertyDependency(level, MetaProperties.Finished, UpdateCurrentLevel);

        if (m_unlockQuests != null)
        {
            foreach (var quest in m_unlockQuests)
            {
                // A change in any unlock quest's QuestState marks Locked for re-evaluation.
                RegisterDependent<bool>(MetaProperties.Locked, quest, MetaProperties.QuestState);
            }
        }
    }

    private void OnDestroy()
    {
        foreach (var level in m_levels)
            MetaDispatcher.RemObjectPropertyDependency(level, MetaProperties.Finished, UpdateCurrentLevel);
    }
}
