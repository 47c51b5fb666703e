/*
 * Main piggy bank view. At initialization it binds a countdown label to the controller's repeating
 * timer, hands the bank's first three stages to three lists of contexts, redraws on each timer
 * cycle, and mirrors the collected power gold into a label. On each change it draws the progress
 * bar from the previous normalized progress to the current one, animating only when the bank's
 * request flag is set.
 */
using System;
using System.Collections.Generic;
using AM.MetaSystem;
using MetaModel;
using TMPro;
using UniRx;
using UnityEngine;
using Utils;

/// <summary>
/// Meta Piggy-back view.
/// </summary>
public class MetaPiggyBankView : MetaView<MetaPiggyBank>
{
    #region Meta
    
    [SerializeField]
    protected List<MetaContext> m_stage1Context;

    [SerializeField]
    protected List<MetaContext> m_stage2Context;
    
    [SerializeField]
    protected List<MetaContext> m_stage3Context;

    [SerializeField]
    protected TextMeshProUGUI m_timer;

    [SerializeField]
    protected TextMeshProUGUI m_collectedOnM3;
    
    [SerializeField]
    private SimpleProgressBar m_progressBar;

    #endregion

    protected override void OnInitialize()
    {
        base.OnInitialize();
        MetaPiggyBank piggyBank = GetObject();
        if (piggyBank == null)
        {
            return;
        }
        RepeatableTimer timer = PiggyBankController.Instance.Timer;
        if (m_timer != null && timer != null)
        {
            // Drawn once from the current remaining time, then again on each value the timer's
            // observable emits.
            RefreshTimer(timer.TimeLeft);
            timer.AsObservable().Subscribe(RefreshTimer).AddTo(this);
        }
        // Stages map by position: list 1 gets Stages[0], list 2 gets Stages[1] and list 3 gets
        // Stages[2]. A bank with fewer stages leaves the extra lists unset.
        if (m_stage1Context != null && piggyBank.Stages.Count >= 1)
        {
            m_stage1Context.ForEach(i => i.SetObject(piggyBank.Stages[0]));
        }
        if (m_stage2Context != null && piggyBank.Stages.Count >= 2)
        {
            m_stage2Context.ForEach(i => i.SetObject(piggyBank.Stages[1]));
        }
        if (m_stage3Context != null && piggyBank.Stages.Count >= 3)
        {
            m_stage3Context.ForEach(i => i.SetObject(piggyBank.Stages[2]));
        }
        if (timer != null)
        {
            timer.OnCycleCompleted().Subscribe(_ => { OnChanged(); }).AddTo(this);
        }
        if (m_collectedOnM3 != null)
        {
            piggyBank.CollectedPowerGold.SubscribeToText(m_collectedOnM3).AddTo(this);
        }
    }
    
    private void RefreshTimer(TimeSpan time)
    {
        // Hours include whole days, so 1 day, 2 hours, 5 minutes and 7 seconds shows as
        // "26:05:07". Minutes and seconds always use two digits.
        Helpers.SetText(m_timer, $"{time.Hours + 24 * time.Days:#:;;}{time.Minutes:00}:{time.Seconds:00}");
    }

    protected override void OnChanged()
    {
        base.OnChanged();
        MetaPiggyBank piggyBank = GetObject();
        if (piggyBank == null || !MetaControllers.Initialized ||
            !PiggyBankController.Initialized)
        {
            return;
        }

        PiggyBankController controller = PiggyBankController.Instance;
        if (m_progressBar != null)
        {
            // Snaps to the previous progress first, so an animated update starts from where the
            // bar stood before.
            m_progressBar.SetProgress(controller.GetPrevNormProgress());
            if (piggyBank.AnimateProgressBar)
            {
                m_progressBar.SetProgress(controller.GetNormProgress(), true);
                // The flag is cleared so the animation plays only once. Later redraws, such as the
                // one after a timer cycle, jump straight to the current value.
                piggyBank.AnimateProgressBar = false;
            }
            else
            {
                m_progressBar.SetProgress(controller.GetNormProgress());
            }
        }
    }
}
