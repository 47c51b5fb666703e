/*
 * Chooses the random seed for each match-3 level. A seed set through SetUnconditionalSeed is used
 * once and then cleared. Otherwise the level's seed lists, found in meta data, supply a test seed
 * if they have one. Failing that, they supply an easy or hard seed chosen from the player's
 * streaks, inactivity and session bonus, using the parameter set that matches EverMonetized. If
 * all of these fail, a fresh random seed is used. Static fields carry the bonus counters between
 * calls, and two debug strings describe the last choice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AM;
using AM.MetaSystem;
using MetaModel;

public static class SeedController
{
    /// <summary>
    /// When several easy reasons apply, the higher value wins; the hard reason has the lowest
    /// value, 0.
    /// </summary>
    enum Priorities
    {
        EasierMonetizationInSession = 3,
        EasierLongInactivity = 2,
        EasierLoseCombo = 1,
        HarderWinCombo = 0
    }
    
    static List<MetaLevelSeedLists> m_seedLists;
    static List<MetaSeedSystemParameters> m_seedParameters;
    static MetaSeedSystemParameters currentSeedSystemParameters;
    /// <summary>
    /// Nullable, so that "no forced seed" is distinct from every int, including 0.
    /// </summary>
    static int? m_nextUncoditionalSeed = null;

    static bool monetizationBonusToActivate;
    static int currentMonetizationBonusDuration;

    static int currentInactivityBonusDuration;

    public static string SeedDebugInfo { get; private set; }
    public static string SeedCategoryDebugInfo { get; private set; }

    public static void SetUnconditionalSeed(int seed)
    {
        m_nextUncoditionalSeed = seed;
    }

    /// <summary>
    /// Turns the monetization bonus on and restarts its count, allowing up to
    /// m_monetizationForEasyDuration easy seeds.
    /// </summary>
    public static void RememberMonetizationInSession()
    {
        monetizationBonusToActivate = true;
        currentMonetizationBonusDuration = 0;
    }
    /// <summary>
    /// A value of 0 or less from a list counts as none and falls through to the next source. An
    /// unconditional seed leaves SeedCategoryDebugInfo unchanged.
    /// </summary>
    public static int GetSeed(MetaMatch3Level level)
    {
        int seed = 0;
        SeedDebugInfo = level.m_levelData.name + " ";
        
        if (m_nextUncoditionalSeed != null)
        {
            seed = m_nextUncoditionalSeed.Value;
            m_nextUncoditionalSeed = null;
            UnityEngine.Debug.Log($"SeedController: unconditional seed");
            SeedDebugInfo += seed;
            return seed;
        }
            
            
        MetaLevelSeedLists lists = FindSeedListsForLevel(level);

        if (lists != null)
        {
            seed = lists.UseRandomTestSeed();
            if (seed > 0)
            {
                UnityEngine.Debug.Log($"SeedController: test seed");
                SeedDebugInfo += seed;
                SeedCategoryDebugInfo = "test seed";
                return seed;
            }
             
            UpdateCurrentSeedParameters();
            if (currentSeedSystemParameters != null)
            {
                seed = FindDynamicDifficultySeed(lists);
            }
            // The dynamic lookup returns -1 when no reason applies, so the random fallback below
            // is used.
            if (seed > 0)
            {
                SeedDebugInfo += seed;
                return seed;
            }
        }

        seed = new RandomWithSeed().seed;
        SeedDebugInfo += seed;
        UnityEngine.Debug.Log($"SeedController: standard random seed");
        SeedCategoryDebugInfo = "NORMAL random";
        return seed;
    }

    /// <summary>
    /// Returns the highest easy priority that applies, or -1 if none does. For example, if
    /// inactivity and a losing streak both qualify, the list is {2, 1} and the result is 2.
    /// currentSeedSystemParameters must be non-null.
    /// </summary>
    static int GetPickEasySeedPriority()
    {
        List<int> pickList = new List<int>();
        if (monetizationBonusToActivate && currentMonetizationBonusDuration < currentSeedSystemParameters.m_monetizationForEasyDuration)
        {
            pickList.Add((int)Priorities.EasierMonetizationInSession);
        }
        if (DaysSinceLastLogin() >= currentSeedSystemParameters.m_daysInactiveForEasy &&
            currentInactivityBonusDuration < currentSeedSystemParameters.m_daysInactiveForEasyDuration)
        {
            pickList.Add((int)Priorities.EasierLongInactivity);
        }
        if (MetaPreferences.Instance.LevelsLostInSeries >= currentSeedSystemParameters.m_failComboForEasy)
        {
            pickList.Add((int)Priorities.EasierLoseCombo);
        }

        if (pickList.Count > 0)
        {
            return pickList.Max();
        }

        return -1;
    }
    

    /// <summary>
    /// Returns 0 when the win streak reaches the threshold, and -1 otherwise.
    /// </summary>
    static int GetPickHardSeedPriority()
    {
        if (MetaPreferences.Instance.LevelsWonInSeries >= currentSeedSystemParameters.m_winComboForHardSeeds)
        {
            return (int) Priorities.HarderWinCombo;
        }

        return -1;
    }

    /// <summary>
    /// Read from the current meta data on each call, so data reloaded by a restart are the ones
    /// used. If no entry matches EverMonetized, the current parameters become null and no dynamic
    /// seed is picked.
    /// </summary>
    static void UpdateCurrentSeedParameters()
    {
        m_seedParameters = AM.Singleton<MetaManager>.EarlyInstance.FindObjects<MetaSeedSystemParameters>().ToList();

        currentSeedSystemParameters = m_seedParameters.Find(x => x.m_everMonetized == MetaPreferences.Instance.EverMonetized);
    }
    
    /// <summary>
    /// Reloads the lists from meta data on each call; returns null when no list has this level's
    /// data.
    /// </summary>
    static MetaLevelSeedLists FindSeedListsForLevel(MetaMatch3Level level)
    {
        m_seedLists = AM.Singleton<MetaManager>.EarlyInstance.FindObjects<MetaLevelSeedLists>().ToList();

        return m_seedLists.Find(x => x.m_levelData == level.m_levelData);
    }

    /// <summary>
    /// Every easy priority is at least 1 and hard is 0, so any applicable easy reason beats hard.
    /// For example, easy -1 and hard 0 gives a hard seed, while both -1 give -1. The bonus counters
    /// advance only when an easy seed was actually returned.
    /// </summary>
    static int FindDynamicDifficultySeed(MetaLevelSeedLists lists)
    {
        int seed = -1;

        if (currentSeedSystemParameters != null)
        {
            int pickEasySeed = GetPickEasySeedPriority();
            int pickHardSeed = GetPickHardSeedPriority();

            if(pickEasySeed >= pickHardSeed && pickEasySeed >= 0)
            {
                seed = lists.UseRandomEasySeed();
                if (seed > 0)
                {
                    // Only the reason that chose the seed uses up its bonus; a lose-combo pick has
                    // no counter.
                    if (pickEasySeed == (int)Priorities.EasierLongInactivity)
                    {
                        currentInactivityBonusDuration++;
                    }
                    if (pickEasySeed == (int)Priorities.EasierMonetizationInSession)
                    {
                        currentMonetizationBonusDuration++;
                    }
                    
                    UnityEngine.Debug.Log($"SeedController: easier seed {(Priorities)pickEasySeed}");
                    SeedCategoryDebugInfo = $"EASY {(Priorities)pickEasySeed}";
                }
            }
            else if(pickHardSeed >= 0)
            {
                seed = lists.UseRandomHardSeed();
                if (seed > 0)
                {
                    UnityEngine.Debug.Log($"SeedController: harder seed {(Priorities)pickHardSeed}");
                    SeedCategoryDebugInfo = $"HARD {(Priorities)pickHardSeed}";
                }
            }
        }

        return seed;
    }

    /// <summary>
    /// Whole days between this launch and the previous one, truncated, so 2.9 days gives 2. Returns
    /// 0 when there is no previous launch.
    /// </summary>
    static int DaysSinceLastLogin()
    {
        if (MetaPreferences.Instance.LastLaunchTime == null)
        {
            return 0;
        }

        TimeSpan difference = MetaPreferences.Instance.LaunchTime - MetaPreferences.Instance.LastLaunchTime.Value;
        return (int)difference.TotalDays;
    }
}
