/*
 * Trigger that runs its action when a quest's state becomes the trigger state, Done by default. In
 * Selected mode it watches one configured quest through an object property dependency. In Any mode
 * it watches the state of every quest through a type dependency and reads which quest changed from
 * the dispatcher. OnDestroy removes whichever dependency the mode registered.
 */
using System;
using AM.MetaSystem;
using LazyUtils;
using Sirenix.OdinInspector;
using UnityEngine;

public class OnMetaQuestStateChangedTrigger : WorldTrigger
{
    private enum QuestSelectionMode
    {
        Selected,
        Any
    }

    /// <summary>
    /// Selected is the first enum value, so it is the default for a new component.
    /// </summary>
    [SerializeField] private QuestSelectionMode m_questSelectionMode;
    [SerializeField] private MetaModel.MetaQuest.QuestState m_triggerState = MetaModel.MetaQuest.QuestState.Done;

    /// <summary>
    /// The quest field is shown in the inspector only in Selected mode, because Any mode does not
    /// use it.
    /// </summary>
    [ShowIf(nameof(IsSelectionModeSelected), true)]
    [SerializeField]
    private LazyMetaObject m_lazyMetaQuest;
    
    private MetaModel.MetaQuest m_quest;

    private MetaModel.MetaQuest Quest
    {
        get
        {
            if (m_quest == null)
            {
                m_quest = LazyUtils.LazyUtils.GetMetaObject<MetaModel.MetaQuest>(m_lazyMetaQuest);
            }

            return m_quest;
        }
    }

    private bool IsSelectionModeSelected()
    {
        return m_questSelectionMode == QuestSelectionMode.Selected;
    }

    protected void Start()
    {
        switch (m_questSelectionMode)
        {
            case QuestSelectionMode.Selected:
                // In Selected mode an unset reference is a setup error and throws, naming the
                // object's full transform path.
                if (null == m_lazyMetaQuest)
                {
                    throw new NullReferenceException("OnMetaQuestStateChangedTrigger: meta quest not set, " +
                                                     TDHelpers.FullPath(transform));
                }
                
                // If the quest does not resolve, nothing is registered and the trigger stays
                // inert.
                if (Quest != null)
                {
                    MetaDispatcher.AddObjectPropertyDependency(Quest, MetaProperties.QuestState, OnSelectedQuestStateChanged);
                }
                break;
            case QuestSelectionMode.Any:
                MetaDispatcher.AddTypePropertyDependency(typeof(MetaModel.MetaQuest), MetaProperties.QuestState, OnAnyQuestStateChanged);
                break;
        }
    }

    private void OnAnyQuestStateChanged()
    {
        // In Any mode the dispatcher's DependencyObject identifies which quest changed; anything
        // that is not a quest is logged and ignored.
        var quest = MetaDispatcher.DependencyObject as MetaModel.MetaQuest;
        if (quest == null)
        {
            Debug.LogError("OnMetaQuestStateChangedTrigger: Something went wrong..");
            return;
        }

        if (quest.State != m_triggerState)
        {
            return;
        }
        InvokeAction();
    }

    private void OnSelectedQuestStateChanged()
    {
        // Reads the backing field directly, which is set because registration only happened after
        // Quest resolved it.
        if (m_quest.State != m_triggerState)
        {
            return;
        }
        InvokeAction();
    }

    private void OnDestroy()
    {
        // The backing field is checked so that teardown never resolves the quest; if it never
        // resolved, nothing was registered for Selected mode.
        if (m_questSelectionMode == QuestSelectionMode.Selected && m_quest != null)
        {
            MetaDispatcher.RemObjectPropertyDependency(m_quest, MetaProperties.QuestState, OnSelectedQuestStateChanged);
        }
        else if (m_questSelectionMode == QuestSelectionMode.Any)
        {
            MetaDispatcher.RemTypePropertyDependency(typeof(MetaModel.MetaQuest), MetaProperties.QuestState, OnAnyQuestStateChanged);
        }
    }
}
