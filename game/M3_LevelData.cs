/*
 * Holds the serialized settings of one match-3 level: moves, three task goals, board size and
 * per-field descriptors, balance weights, and the settings of each special element, such as
 * squids, melons, licorice, birds, clouds, feathers and spawners. Its only logic is the
 * moves-count check that the inspector runs through ValidateInput, which ties the moves value to
 * the endless-level flag and the final-cascade flag.
 */
using System.Collections.Generic;
using AM.MetaSystem;
using AM.LazySystem;
using UnityEngine;
using M3_Utils;

using JetBrains.Annotations;
using Sirenix.OdinInspector;

public class M3_LevelData : MetaObject
{
    /// <summary>
    /// Sentinel moves value equal to int.MaxValue; ValidateMovesCount requires it on endless levels
    /// and rejects it on all others.
    /// </summary>
    public const int FakeInfinityMovesCount = 2147483647;

    public MetaMatch3LevelDifficulty m_difficulty;

    /// <summary>
    /// The inspector passes the moves value to ValidateMovesCount and shows an error message when
    /// it returns false.
    /// </summary>
    [ValidateInput("ValidateMovesCount", null, InfoMessageType.Error)]
    public int m_movesCount;
    public bool m_isEndlessLevel;

    public MetaMatch3Task m_task1;
    public MetaMatch3Task m_task2;
    public MetaMatch3Task m_task3;
    public int m_task1Count;
    public int m_task2Count;
    public int m_task3Count;
    public MetaModel.MetaPowerUp m_suggestedPowerUp;
    public List<M3_FieldDescriptor> m_fieldsDefinition;

    public Vector2Int m_boardSize;
    public int m_gameBackgroundIndex;
    public bool m_showFinalCascade;
    public bool m_showGravityVisualisation;

    public M3_BalanceWeights m_colorBalance;
    public M3_BalanceWeights m_majorityBalance;
    public M3_BalanceWeights m_goalsBalance;

    //Squid logic
    [System.Serializable]
    public class PredefinedOrbColorsList
    {
        public int                     Column;
        public List<int>               Colors;
        public PredefinedOrbColorsList()
        {
            Colors = new List<int>();
        }
        public PredefinedOrbColorsList(int column) : this()
        {
            Column = column;
        }
    }
    /// <summary>
    /// Per-column orb color lists, grouped under the squid settings; each entry pairs one column
    /// with its own color list.
    /// </summary>
    public List<PredefinedOrbColorsList> m_predefinedOrbs;

    public int                  m_maxDescendingOrbs;            // Count of squids which fall at this level
    public List<int>            m_specialSpotsTopLine;
    public List<int>            m_specialSpotsBottomLine;

    //Melon logic
    public List<Vector2Int>     m_melons;
    public List<bool>           m_allowRotate;

    //Licorice Rope

    public int                  m_licoriceMaxCount;
    public int                  m_licoriceStartStage;
    public List<int>            m_licoriceColumns;
    public float                m_licoriceFallProbability;

    //Flying birds logic
    public int                  m_birdsMaxCount;
    public List<int>            m_birdsColumns;

    //Clouds
    public int                  m_cloudsDefaultStage;

    public bool                 m_isBoosterTutorialLevel;

    public bool                 m_allowDragonSpecialOrbCreation = true;

    //Feathers
    public int                  m_feathersMaxCount;
    public List<int>            m_feathersColumns;

    //Spawner
    public int	m_spawnerSpawnCount = 0;

    //Match Difficulty
    public float m_targetWinRatio;

    //Tutorial
    public LazyPrefab m_TutorialPrefab;
    public LazyPrefab m_LevelExploreTutorialPrefab;

    [UsedImplicitly]
    private bool ValidateMovesCount(int movesCount)
    {
        // Example: an endless level with 2147483647 moves and m_showFinalCascade off passes, but
        // fails with the cascade on or with 30 moves; a normal level passes with 30 and fails with
        // 0, a negative value or the sentinel.
        if (m_isEndlessLevel)
            return movesCount == FakeInfinityMovesCount && m_showFinalCascade == false;

        return movesCount > 0 && movesCount != FakeInfinityMovesCount;
    }
}
