/*
 * Shows a special offer's remaining time text. The text is refreshed on each object change and on
 * a timer that runs only while the component is enabled. The timer ignores time scale, so the
 * countdown keeps moving when time scale is set to zero.
 */
using System;
using AM.MetaSystem;
using MetaModel;
using TMPro;
using UniRx;
using UnityEngine;
using Utils;

public class MetaSpecialOfferCountdownView : MetaView<MetaSpecialOffer>
{
    [SerializeField, Range(0.1f, 5f)]
    private float m_refreshTime = 0.5f;

    [SerializeField]
    private TextMeshProUGUI m_text;
    
    private IDisposable m_refreshSub;

    protected override void OnObjectChanged()
    {
        base.OnObjectChanged();
        RefreshCountdown();
    }

    private void OnEnable()
    {
        // Created in OnEnable and disposed in OnDisable, so each enabled period has one interval
        // subscription.
        m_refreshSub = Observable
            .Interval(TimeSpan.FromSeconds(m_refreshTime), Scheduler.MainThreadIgnoreTimeScale)
            .Subscribe(_ => RefreshCountdown());
        RefreshCountdown();
    }

    private void OnDisable()
    {
        m_refreshSub?.Dispose();
        m_refreshSub = null;
    }

    private void RefreshCountdown()
    {
        // Ticks can fire before an offer is assigned, and in that case they do nothing.
        if (!HasObject())
        {
            return;
        }
        MetaSpecialOffer specialOffer = GetObject();
        Helpers.SetText(m_text, specialOffer.RemainingTimeText);
    }
}
