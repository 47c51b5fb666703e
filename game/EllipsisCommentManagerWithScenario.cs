/*
 * Extends the comment-cloud manager by also switching the Locked flag of a configured
 * MetaNPCScenario. The scenario is unlocked when any quest enters the Working state or when a
 * dialog or decoration-selection window opens. It is locked again when a dialog window closes,
 * unless the last quest seen entering Working is still working. The window and quest handlers are
 * added after the base subscriptions in Initialize and removed in OnDestroy.
 */
using System;
using System.Collections.Generic;
using AM;
using AM.MetaSystem;
using AM.WindowSystem;
using MetaModel;
using UnityEngine;

public class EllipsisCommentManagerWithScenario : EllipsisCommentManager
{
    [SerializeField]
    private LazyMetaObject m_noCommentScenario;
    /// <summary>
    /// Resolved from the lazy reference on every access rather than cached.
    /// </summary>
    private MetaNPCScenario NoCommentScenario => LazyUtils.LazyUtils.GetMetaObject<MetaNPCScenario>(m_noCommentScenario);
    private MetaQuest m_currentQuest;
    
    private readonly List<Type> m_noCommentWindows = new List<Type>()
    {
        typeof(MetaWindow_Dialog), 
    };

    /// <summary>
    /// Windows of these types unlock the scenario when they open but leave the lock untouched when
    /// they close.
    /// </summary>
    private readonly List<Type> m_noCommentWindowsOpenOnly = new List<Type>()
    {
        typeof(MetaWindow_DecorationSelection),
    };

    protected override void Initialize()
    {
        base.Initialize();

        WindowManager.Instance.WindowOpening += WindowOpening;
        WindowManager.Instance.WindowClosing += WindowClosing;

        MetaDispatcher.AddTypePropertyDependency(typeof(MetaQuest), MetaProperties.QuestState, OnAnyQuestStateChanged);
    }

    private void OnAnyQuestStateChanged()
    {
        MetaQuest quest = MetaDispatcher.DependencyObject as MetaQuest;
        if (quest == null)
        {
            return;
        }
        if (quest.State == MetaQuest.QuestState.Working)
        {
            m_currentQuest = quest;
            SetLocked(false);
        }
    }

    private void WindowOpening(Window window)
    {
        if (m_noCommentWindows.Contains(window.GetType()))
        {
            SetLocked(false);
        }

        if (m_noCommentWindowsOpenOnly.Contains(window.GetType()))
        {
            SetLocked(false);
        }
    }

    private void WindowClosing(Window window)
    {
        if (m_noCommentWindows.Contains(window.GetType()))
        {
            // m_currentQuest holds only the last quest that entered Working, so closing a dialog
            // while that quest is still running keeps the scenario unlocked.
            if (m_currentQuest != null && m_currentQuest.State == MetaQuest.QuestState.Working)
            {
                return;
            }
            
            SetLocked(true);
        }
    }
    
    protected override void OnDestroy()
    {
        base.OnDestroy();
        
        if (WindowManager.Initialized)
        {
            WindowManager.Instance.WindowOpening -= WindowOpening;
            WindowManager.Instance.WindowClosing -= WindowClosing;
        }
        
        MetaDispatcher.RemTypePropertyDependency(typeof(MetaQuest), MetaProperties.QuestState, OnAnyQuestStateChanged);
    }

    private void SetLocked(bool locked)
    {
        NoCommentScenario.Locked = locked;
    }
}
