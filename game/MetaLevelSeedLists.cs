using AM.MetaSystem;
using AM.Workbook;
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;

[WorkbookLoad("Match3LevelSeeds")]
[WorkbookAssetPath("Match3LevelSeeds")]
public partial class MetaLevelSeedLists : MetaObject
{
    [Required]
    public M3_LevelData m_levelData;

    public List<int> m_easySeeds;
    public List<int> m_hardSeeds;
    public List<int> m_testSeeds;

    [MetaData]
    private List<int> m_usedSeeds;

    /// <summary>
    /// MetaAwake filling members not filled from editor
    /// </summary>
    public void MetaAwake()
    {
        // Saved data may lack the used list, so it is created here before any seed is taken.
        if (m_usedSeeds is null)
            m_usedSeeds = new List<int>();
    }

    public int UseRandomEasySeed()
    {
        // Only a positive result is recorded as used, so zero or a negative value is never stored.
        var seed = GetRandomNotUsedSeedFromList(m_easySeeds);
        if (seed > 0)
            m_usedSeeds.Add(seed);

        return seed;
    }

    public int UseRandomHardSeed()
    {
        var seed = GetRandomNotUsedSeedFromList(m_hardSeeds);
        if (seed > 0)
            m_usedSeeds.Add(seed);

        return seed;
    }

    public int UseRandomTestSeed()
    {
        var seed = GetRandomNotUsedSeedFromList(m_testSeeds);
        if (seed > 0)
            m_usedSeeds.Add(seed);

        return seed;
    }

    /// <summary>
    /// A random seed of the list that is not in the used list yet, or -1 when the list is missing,
    /// empty or used up.
    /// </summary>
    private int GetRandomNotUsedSeedFromList(List<int> seeds)
    {
        if (seeds == null)
            return -1;

        var notUsedSeeds = seeds.FindAll(seed => !m_usedSeeds.Contains(seed));
        if (notUsedSeeds.Count == 0)
            return -1;

        return notUsedSeeds[Random.Range(0, notUsedSeeds.Count)];
    }
}
