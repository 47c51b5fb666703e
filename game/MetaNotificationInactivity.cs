/*
 * Schedules the inactivity reminder after the base delay Time, given in seconds. When
 * m_showInAfternoon is set, it moves the reminder to 18:00 local time on the day that delay would
 * end. If that moment has already passed, the reminder goes to 18:00 the next day.
 */
using System;
using UnityEngine;

public sealed class MetaNotificationInactivity : MetaLocalNotification
{
    [SerializeField] [Space(10)] private bool m_showInAfternoon = true;

    public override string GetID () { return "NOTIFICATION_INACTIVITY"; }

    #region Scheduling

    protected override bool Schedule(bool forced = false)
    {
        if (!base.Schedule(forced))
            return false;

        //Cancel previous
        if (!string.IsNullOrEmpty(LastScheduledID))
            NotificationManager.Instance.CancelLocalNotification(LastScheduledID);

        LastScheduledID = null;

        var time = TimeSpan.FromSeconds(Time);

        if (m_showInAfternoon)
        {
            //Delay to 6pm if needed.
            var timeNow = MetaTimeManager.EarlyInstance.localNow;
            var timeFuture = (timeNow + time);
            // Example: now 20:00 with Time 3600 s gives 21:00 today, so the target is 18:00 today,
            // already past, and the else branch adds 24 h to give 22 h, firing 18:00 tomorrow.
            var dateFuture = new DateTime(timeFuture.Year, timeFuture.Month, timeFuture.Day, 18, 0, 0, 0, DateTimeKind.Local);

            // Example: now 10:00 with Time 36000 s ends at 20:00, yet the target is 18:00 today, 8
            // h away, so the delay can come out shorter than Time.
            if (dateFuture > timeNow)
            {
                time = (dateFuture - timeNow);
            }
            else
            {
                //Display tommorow.
                time = (dateFuture - timeNow) + TimeSpan.FromHours(24);
            }
        }

        DevelopmentBase<Development>.Log($"Scheduling inactivity notification for {MetaTimeManager.EarlyInstance.localNow + time}");
        LastScheduledID = NotificationManager.Instance.ScheduleLocalNotification(time, Title, Content, Icon);
        LastScheduledTime = DateTime.Now;

        return !string.IsNullOrEmpty(LastScheduledID);
    }
    #endregion
}
