/*
 * Schedules a daily 18:15 local-time notification while the first cake time-limited event is
 * active. Initialize listens to the event's Active property: activation reschedules and
 * deactivation cancels the pending notification. Schedule replaces any earlier notification and
 * measures the delay from the meta clock's local time.
 */
using System;
using System.Linq;
using AM;
using AM.MetaSystem;

public class MetaNotificationTLECake : MetaLocalNotification
{
    private MetaTLEWinLevels m_tle;

    public override string GetID() => "NOTIFICATION_TLE_CAKE";

    public override void Initialize()
    {
        if (!Singleton<MetaManager>.Initialized)
        {
            return;
        }
        m_tle = Meta.Instance.FindObjects<MetaTLECake>().FirstOrDefault();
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

    public override bool CanSchedule() => base.CanSchedule() && m_tle != null && m_tle.Active;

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
        var notifyTime = new DateTime(
            currentTime.Year,
            currentTime.Month,
            currentTime.Day,
            18,
            15,
            0,
            0,
            DateTimeKind.Local);

        var delay = notifyTime - currentTime;
        // After today's 18:15 the notification moves to tomorrow and is dropped if the event ends
        // first; for example, at 20:00 the delay is 22h15m.
        if (currentTime > notifyTime)
        {
            notifyTime = notifyTime.AddDays(1);
            delay = notifyTime - currentTime;
            if (delay >= m_tle.ActiveTimeLeft)
            {
                return false;
            }
        }
        else if (delay.TotalMinutes < 10)
        {
            var offset = new TimeSpan(0, 10 - (int)delay.TotalMinutes, 0);
            notifyTime = notifyTime + offset;
            delay = delay + offset;
        }

        Development.Log(string.Format("Scheduling tle cake notification for {0}", notifyTime));

        LastScheduledID = Singleton<NotificationManager>.Instance.ScheduleLocalNotification(delay, Title, Content, Icon);
        // LastScheduledTime uses the system clock, not the meta time manager used for the delay.
        LastScheduledTime = DateTime.Now;

        return !string.IsNullOrEmpty(LastScheduledID);
    }
}
