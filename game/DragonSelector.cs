/*
 * Picks which helper dragon to show for a match-3 level and reports how much of the dragon
 * collection is unlocked. MetaStart loads every MetaNPCDragon and subscribes to level-finished and
 * hatch-quest changes. Finishing a main-path level moves to the next dragon in a shuffled queue,
 * while a finished hatch quest puts its dragon straight into the selection. SelectedDragon reads
 * that selection and fills it lazily, and MetaAwake clears all selection state. GetDragons must
 * have run before any selection is made, because the queue is built from Dragons.
 */
using System.Collections.Generic;
using System.Linq;
using AM;
using AM.MetaSystem;
using MetaModel;
using UnityEngine;

[CreateAssetMenu(fileName = "DragonSelector", menuName = "Meta/DragonSelector")]
public class DragonSelector : MetaObject
{
    public static DragonSelector Instance { get; private set; }
    public static bool HasInstance => Instance != null;
    
    public List<MetaNPCDragon> Dragons { get; private set; }

    private List<MetaNPCDragon> m_dragonSelectionQueue;
    private MetaNPCDragon m_selectedDragon;
    private int m_dragonIndex = 0;

    /// <summary>
    /// Counts each unlocked dragon plus its unlocked skins other than the default, then divides by
    /// three per dragon. With 4 dragons, 2 of them unlocked and one extra unlocked skin, the result
    /// is 3 / 12 = 0.25.
    /// </summary>
    public float GetDragonsCollectionProgress()
    {
        int unlockedDragonsWithSkinsCount = 0;
        
        foreach (var dragon in Dragons)
        {
            if (!dragon.Locked)
            {
                unlockedDragonsWithSkinsCount++;
                var addDragonSkins = dragon.Skins
                    ?.Where(s => s != dragon.DefaultSkin && !s.Locked);
                if (addDragonSkins != null)
                {
                    unlockedDragonsWithSkinsCount += addDragonSkins.Count();
                }
            }
        }

        return unlockedDragonsWithSkinsCount / (Dragons.Count * 3f);
    }

    private void GetDragons()
    {
        Dragons = MetaManager.EarlyInstance.FindObjects<MetaNPCDragon>().ToList();
    }

    /// <summary>
    /// Returns null for a missing level or path and for the first main-path level. A path's
    /// predefined dragon wins over the rotation.
    /// </summary>
    public MetaNPC SelectedDragon(MetaMatch3Level level)
    {
        if (level == null || level.Path == null)
        {
            return null;
        }
        
        if (level.Path.PredefinedDragon == null)
        {
            if (level.Path.PathType == MetaLevelPathType.Main && level.Path.CurrLevelNumber == 1)
            {
                return null;
            }

            if (m_selectedDragon == null)
            {
                SelectDragon();
            }
            
            return m_selectedDragon;
        }

        return level.Path.PredefinedDragon;
    }

    public void CheatSelectNextDragon()
    {
        SelectDragon();
    }

    protected void MetaAwake()
    {
        Instance = this;
        
        m_dragonSelectionQueue?.Clear();
        m_dragonSelectionQueue = null;
        m_selectedDragon = null;
        m_dragonIndex = 0;
    }

    protected void MetaStart()
    {
        GetDragons();
        
        MetaDispatcher.AddTypePropertyDependency(typeof(MetaMatch3Level), MetaProperties.Finished, LevelFinished);
        MetaDispatcher.AddTypePropertyDependency(typeof(MetaHatchQuest), MetaProperties.QuestState, DragonHatched);
    }

    private void OnDestroy()
    {
        Instance = null;
        
        MetaDispatcher.RemTypePropertyDependency(typeof(MetaMatch3Level), MetaProperties.Finished, LevelFinished);
        MetaDispatcher.RemTypePropertyDependency(typeof(MetaHatchQuest), MetaProperties.QuestState, DragonHatched);
    }

    private void LevelFinished()
    {
        MetaMatch3Level level = MetaDispatcher.DependencyObject as MetaMatch3Level;
        if (level != null && level.Path.PathType == MetaLevelPathType.Main)
        {
            SelectDragon();
        }
    }
    
    /// <summary>
    /// A finished hatch quest overrides the current selection only if its dragon is allowed both in
    /// the selector and as a helper. The queue and its index are left as they are.
    /// </summary>
    private void DragonHatched()
    {
        MetaHatchQuest quest = MetaDispatcher.DependencyObject as MetaHatchQuest;
        if (quest != null && quest.IsDone)
        {
            MetaNPCDragon dragon = quest.HatchedDragon;
            if (dragon != null && dragon.AllowedInDragonSelector && dragon.AllowedAsHelperDragon)
            {
                m_selectedDragon = quest.HatchedDragon;
            }
        }
    }
    
    private void SelectDragon()
    {
        if (m_dragonSelectionQueue == null)
        {
            ResetDragonSelectionQueue();
            
            // On the first call, a dragon that is already selected, such as a freshly hatched one,
            // is kept instead of taking the queue's first entry.
            if (m_selectedDragon != null)
            {
                return;
            }
        }
        
        if (m_dragonSelectionQueue.Count == 0)
        {
            Debug.LogError("DragonSelector: There is no available dragon", this);
            return;
        }
        
        // With three eligible dragons, calls take indices 0, 1 and 2. The fourth call rebuilds the
        // queue and starts again at 0.
        if (m_dragonIndex >= m_dragonSelectionQueue.Count)
        {
            ResetDragonSelectionQueue();
        }

        m_selectedDragon = m_dragonSelectionQueue[m_dragonIndex++];
    }

    private void ResetDragonSelectionQueue()
    {
        // Only unlocked dragons allowed both in the selector and as helpers are included. OrderBy
        // sorts them by one Rand.uniform key per dragon, and a dragon unlocked later appears only
        // after the next rebuild.
        m_dragonSelectionQueue = Dragons.Where(npc => !npc.Locked && npc.AllowedInDragonSelector && npc.AllowedAsHelperDragon).OrderBy(npc => Rand.uniform).ToList();
        m_dragonIndex = 0;
    }
}
