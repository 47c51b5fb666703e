/*
 * Base for winter time-limited-event notifications; subclasses supply an hour window, a minimum
 * number of days since activation and an inactivity delay. Initialize listens to the first winter
 * event's Active property, so activation reschedules and deactivation cancels. Schedule picks a
 * moment and drops it if the event ends first. It records the chosen time so CanSchedule refuses
 * again once that moment has passed on the same day.
 */
using System;
using System.Linq;
using AM;
using AM.MetaSystem;

public abstract class MetaNotificationTLEWinterEvent : MetaLocalNotification
{
    protected abstract int FromHour { get; }
    protected abstract int ToHour { get; }
    protected abstract int AfterDays { get; }
    protected abstract int InactiveInMinutes { get; }

    [MetaData(null)]
    private DateTime? m_scheduleDate;

    private MetaTLEWinterEvent m_tle;

    public override void Initialize()
    {
        if (!Singleton<MetaManager>.Initialized)
        {
            return;
        }
        m_tle = Meta.Instance.FindObjects<MetaTLEWinterEvent>().FirstOrDefault();
        if (m_tle == null)
        {
            return;
        }
        MetaDispatcher.AddObjectPropertyListener(m_tle, MetaProperties.Active, ManualSchedule);
        base.Initialize();
    }

    private void ManualSchedule()
    {
        if (CanSchedule())
        {
            Schedule();
        }
        else
        {
            if (!string.IsNullOrEmpty(LastScheduledID) && Singleton<NotificationManager>.Initialized)
            {
                Singleton<NotificationManager>.Instance.CancelLocalNotification(LastScheduledID);
            }
            LastScheduledID = null;
        }
    }

    public override bool CanSchedule()
    {
        if (m_tle == null || !m_tle.Active)
        {
            return false;
        }
        var currentTime = Singleton<MetaTimeManager>.EarlyInstance.localNow;
        // Only the day of the month is compared, not the month or year, so once the stored time
        // has passed today, nothing more is scheduled today.
        if (m_scheduleDate != null && m_scheduleDate < currentTime && m_scheduleDate.Value.Day == currentTime.Day)
        {
            return false;
        }
        return base.CanSchedule() && m_tle.ProgressNorm < 1f;
    }

    protected override bool Schedule(bool forced = false)
    {
        if (!base.Schedule(forced || !Singleton<NotificationManager>.Initialized))
        {
            return false;
        }

        if (!string.IsNullOrEmpty(LastScheduledID))
        {
            Singleton<NotificationManager>.Instance.CancelLocalNotification(LastScheduledID);
        }
        LastScheduledID = null;

        var currentTime = Singleton<MetaTimeManager>.EarlyInstance.localNow;
        var notifyTime = currentTime.AddMinutes(InactiveInMinutes);
        var dayIfWrongRange = 0;
        // Outside [FromHour, ToHour) the notification moves to FromHour tomorrow, and
        // dayIfWrongRange records that one-day shift; for example, 23:00 with FromHour 16 becomes
        // 16:00 the next day.
        if (currentTime.Hour < FromHour || currentTime.Hour >= ToHour)
        {
            notifyTime = new DateTime(currentTime.Year, currentTime.Month, currentTime.Day, FromHour, 0, 0, 0, DateTimeKind.Local);
            notifyTime = notifyTime.AddDays(1);
            dayIfWrongRange++;
        }
        if (!m_tle.LastActivationTime.HasValue)
        {
            return false;
        }
        var customStart = m_tle.LastActivationTime.Value.ToLocalTime();
        // When the moment is too soon after activation, it moves to FromHour on the activation day
        // plus AfterDays, minus the earlier shift. For example, with activation on day 1 at 10:00
        // and AfterDays 10, day 3 at 17:00 gives day 11 at 16:00, while day 3 at 23:00 gives day
        // 10 at 16:00.
        if ((notifyTime - customStart) < TimeSpan.FromDays(AfterDays))
        {
            notifyTime = customStart.AddDays(AfterDays - dayIfWrongRange);
            notifyTime = new DateTime(notifyTime.Year, notifyTime.Month, notifyTime.Day, FromHour, 0, 0, DateTimeKind.Local);
        }

        var delay = notifyTime - currentTime;
        if (delay >= m_tle.ActiveTimeLeft)
        {
            return false;
        }

        // Set before the manager call, so the same-day check in CanSchedule applies even when no
        // ID comes back.
        m_scheduleDate = notifyTime;

        Development.Log(string.Format("Scheduling {0} notification for {1}", name, notifyTime));

        LastScheduledID = Singleton<NotificationManager>.Instance.ScheduleLocalNotification(delay, Title, Content, Icon);
        LastScheduledTime = DateTime.Now;

        return !string.IsNullOrEmpty(LastScheduledID);
    }
}
