/*
 * A singleton that waits for Meta and MetaTimeManager before running its base initialization, then
 * collects every MetaQuest and MetaQuestGroup found in Meta. It answers whether the player holds
 * enough Flames to start at least one pending quest.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AM;
using JetBrains.Annotations;
using MetaModel;
using UnityEngine;
using UnityEngine.Events;

public class MetaQuestsController : Singleton<MetaQuestsController>
{
    public MetaQuest[] Quests
    {
        get;
        private set;
    }

    public MetaQuestGroup[] QuestsGroups
    {
        get;
        private set;
    }
    
    public List<MetaQuestGroup> ActiveGroups
    {
        get;
        private set;
    }

    public UnityEvent OnActiveGroupsChanged;

    protected override IEnumerator OnInitialize()
    {
        yield return Meta.WaitUntilInitialized();
        yield return MetaTimeManager.WaitUntilInitialized();

        yield return base.OnInitialize();
        Quests = Meta.Instance.FindObjects<MetaQuest>();
        QuestsGroups = Meta.Instance.FindObjects<MetaQuestGroup>();
    }
    
    /// <summary>
    /// Returns false before initialization (Quests is null), when no quest is Pending, or when
    /// MetaControllers is not initialized. Otherwise it compares the Flames count with the lowest
    /// StartCost among pending quests: with costs 3 and 5, 4 flames gives true and 2 gives false.
    /// </summary>
    public bool CanPlayerStartAnyQuest()
    {
        var availableQuests = Quests?.ToList().FindAll(q => q.State == MetaQuest.QuestState.Pending);
        if (availableQuests == null || availableQuests.Count == 0 || !MetaControllers.Initialized)
        {
            return false;
        }

        var minStartCost = availableQuests.Min(q => q.StartCost);

        if (MetaControllers.Instance.Flames.GetObject().Count >= minStartCost)
        {
            return true;
        }

        return false;
    }
}
