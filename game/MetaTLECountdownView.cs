/*
 * Writes the event's ActiveTimeLeftString into a text label on object change, on enable, and then
 * every m_refreshTime seconds while enabled. The interval runs on the main thread and ignores
 * Time.timeScale, so a zero time scale does not stop it.
 */
using System;
using UnityEngine;
using UniRx;
using AM.MetaSystem;

using Utils;

using MetaModel;

public class MetaTLECountdownView : MetaView<MetaTLE>
{
    [SerializeField, Range(0.1f, 5f)] float m_refreshTime = 0.5f;
    [SerializeField] TMPro.TextMeshProUGUI m_text;

    IDisposable m_refreshSub;

    protected override void OnObjectChanged()
    {
        base.OnObjectChanged();

        RefreshCountdown();
    }

    void OnEnable()
    {
        m_refreshSub = Observable.Interval(TimeSpan.FromSeconds(m_refreshTime), Scheduler.MainThreadIgnoreTimeScale)
                .Subscribe(_ => RefreshCountdown());

        RefreshCountdown();
    }

    void OnDisable()
    {
        // Disposing stops the interval so a disabled view stops refreshing; OnEnable creates a new
        // subscription each time.
        m_refreshSub?.Dispose();
        m_refreshSub = null;
    }

    void RefreshCountdown()
    {
        var tle = GetObject();
        if(tle != null)
        {
            Helpers.SetText(m_text, tle.ActiveTimeLeftString);
        }
    }
}
