/*
 * Base for labels that count down to a nullable date. While the view is enabled and valid and the
 * date is still ahead, a coroutine refreshes the label about once a second. OnEnable and OnChanged
 * start the loop through EnsureRefreshing, and m_refreshing keeps a second loop from starting.
 * OnDisable and OnObjectReset clear the flag, and the loop ends at its next check.
 */
using System;
using System.Collections;
using AM.LocaleSystem;
using AM.MetaSystem;
using UnityEngine;
using UniRx;
using Helpers = Utils.Helpers;

public abstract class MetaGeneralNullableTimeView : MetaGenericSingleLabelView<DateTime?>
{
    [Header("TimeLeft")]
    [SerializeField]
    protected LocaleString m_timeLeftText;

    private bool m_refreshing;

    /// <summary>
    /// Gives the date minus MetaTimeManager's current UTC time, or zero when no date is set. For
    /// example, an end 90 s away gives 1:30.
    /// </summary>
    public virtual TimeSpan TimeLeft()
    {
        if (DisplayedProperty != null && HasProperty(DisplayedProperty))
        {
            var property = GetProperty(DisplayedProperty);
            if (property != null) 
                return (property.Value - MetaTimeManager.Instance.utcNow);
        }
        
        return TimeSpan.Zero;
    }

    public virtual TimeSpan TimePassed => -TimeLeft();

    /// <summary>
    /// Zero counts as passed, so a missing date never starts the loop.
    /// </summary>
    public virtual bool HasPassed => TimePassed >= TimeSpan.Zero;

    protected override string PropertyValue => m_timeLeftText.Resolve(ResolveKey);

    protected MetaGeneralNullableTimeView(){}
    
    protected virtual void OnEnable()
    {
        EnsureRefreshing();
    }

    protected virtual void OnDisable()
    {
        StopRefreshing();
    }

    protected override void OnChanged()
    {
        base.OnChanged();
        
        EnsureRefreshing();
        RefreshTime();
    }

    protected override void OnObjectReset()
    {
        base.OnObjectReset();

        StopRefreshing();
        RefreshTime();
    }

    protected virtual void EnsureRefreshing()
    {
        var obj = GetObject();
        if (m_refreshing || obj == null || !Validated || HasPassed)
            return;

        m_refreshing = true;

        MainThreadDispatcher.StartEndOfFrameMicroCoroutine(TimeRefreshing());
    }

    protected virtual void StopRefreshing()
    {
        if (m_refreshing)
        {
            m_refreshing = false;
        }
    }

    protected virtual IEnumerator TimeRefreshing()
    {
        // The flag is checked once per second, so stopping can take up to a second to take effect.
        while (m_refreshing)
        {
            RefreshTime();

            var awaiter = Observable.Timer(TimeSpan.FromSeconds(1)).GetAwaiter();
            while (!awaiter.IsCompleted)
            {
                yield return null;
            }
        }
    }

    protected virtual void RefreshTime()
    {
        RefreshLabel();
    }
}
