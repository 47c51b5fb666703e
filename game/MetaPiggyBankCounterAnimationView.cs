/*
 * Power gold counter that starts at the balance from before the latest piggy bank collection and
 * can be tweened up to the current balance. Initialization works out the starting value and may
 * show the full state right away. PlayAnimation then counts up, and when it finishes, UpdateView
 * switches to the full group if the bank is full.
 */
using System;
using AM.MetaSystem;
using AM.Utils;
using DG.Tweening;
using MetaModel;
using TMPro;
using UnityEngine;
using Utils;

/// <summary>
/// Meta piggy bank animation view
/// </summary>
public class MetaPiggyBankCounterAnimationView : MetaView<MetaPiggyBank>
{
    #region Meta

    [SerializeField] private TextMeshProUGUI m_counter;

    [SerializeField] private GameObject[] m_fullGroup;

    [SerializeField] private GameObject[] m_notFullGroup;

    #endregion
    
    private int m_from;
    
    private Tweener m_tweener;

    protected override void OnInitialize()
    {
        base.OnInitialize();
        MetaPiggyBank piggyBank = GetObject();
        if (piggyBank == null)
        {
            return;
        }
        // Gold that actually went into the bank, which is the collected amount minus what
        // overflowed. For example, 40 collected with 10 overflow gives 30.
        int powerGoldAdded = piggyBank.CollectedPowerGold.Value - piggyBank.Overflow;
        // A bank that is full and received nothing new shows the full state immediately at
        // initialization.
        if (piggyBank.IsFull && powerGoldAdded <= 0)
        {
            Helpers.SetActive(m_fullGroup, true);
            Helpers.SetActive(m_notFullGroup, false);
        }
        // Clamped at 0. For example, a balance of 150 with 30 added starts the counter at 120.
        m_from = Mathf.Max(MetaControllers.Instance.PowerGold.Count() - powerGoldAdded, 0);
        Helpers.SetText(m_counter, m_from.ToString());
    }

    public void PlayAnimation(float duration = 0.5f)
    {
        if (m_counter == null)
        {
            return;
        }

        // Tweens m_from linearly from its current value to the live balance and rewrites the label
        // on every step. The label is checked each step because it may be destroyed while the
        // tween is still running.
        DOTween.To(
                () => m_from,
                x => { m_from = x; }, MetaControllers.Instance.PowerGold.Count(), duration)
            .SetEase(Ease.Linear)
            .OnUpdate(() =>
            {
                if (m_counter != null)
                {
                    m_counter.text = m_from.ToString();
                }
            })
            .OnComplete(UpdateView);
    }

    private void UpdateView()
    {
        // Unity's overloaded null check is true for a destroyed component, so a completion
        // callback that arrives after destruction exits here.
        if (this == null || gameObject == null || Context == null)
        {
            return;
        }

        MetaPiggyBank metaObject = GetObject();
        if (metaObject == null)
        {
            return;
        }
        if (metaObject.IsFull)
        {
            Helpers.SetActive(m_fullGroup, true);
            Helpers.SetActive(m_notFullGroup, false);
        }
    }

    private void OnDestroy()
    {
        m_tweener?.Kill(true);
    }
}
