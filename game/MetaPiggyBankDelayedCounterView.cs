/*
 * Shows the power gold collected in the match-3 round. Each new value reaches the label only after
 * the token animation duration has passed. A missing or locked bank, or a missing label, skips the
 * subscription.
 */
using System;
using AM.MetaSystem;
using MetaModel;
using TMPro;
using UniRx;
using UnityEngine;

/// <summary>
/// Meta piggy bank delayed counter view
/// </summary>
public class MetaPiggyBankDelayedCounterView : MetaView<MetaPiggyBank>
{
    #region Meta
    
    [SerializeField]
    private TextMeshProUGUI m_collectedOnM3;
    #endregion

    protected override void OnInitialize()
    {
        base.OnInitialize();
        MetaPiggyBank piggyBank = GetObject();

        if (piggyBank == null || piggyBank.Locked || m_collectedOnM3 == null)
        {
            return;
        }
        
        piggyBank.CollectedPowerGold
            .Delay(TimeSpan.FromSeconds(M3_DragonbankSfx.TokenAnimationDuration))
            .SubscribeToText(m_collectedOnM3)
            .AddTo(this);
    }
}
