/*
 * Schedules the daily-reward local notification for 18:00 local time on the next day, but only
 * while the daily reward is unlocked. A listener on the reward's Locked property calls
 * ManualSchedule, which schedules or cancels. Each schedule also starts an in-process timer that
 * fires an hour after the notification time and runs ManualSchedule again. Regaining application
 * focus disposes that timer.
 */
using System;
using System.Linq;
using AM.MetaSystem;
using AM.WindowSystem;
using UniRx;
using UnityEngine;

public class MetaNotificationDailyReward : MetaLocalNotification
{
    private MetaDailyReward m_dailyReward;
    private IDisposable m_timer;
  

    public override string GetID () { return "NOTIFICATION_DAILY_REWARD"; }

    #region Initialization

    public override void Initialize()
    {
        if (!MetaManager.Initialized)
            return;

        m_dailyReward = Meta.Instance.FindObjects<MetaDailyReward>().FirstOrDefault();
        
        if (m_dailyReward == null)
            return;

        // Reacts to lock changes: unlocking schedules at once, locking cancels any pending
        // notification.
        MetaDispatcher.AddObjectPropertyListener(m_dailyReward, MetaProperties.Locked,
            ManualSchedule);

        // While the app has focus again, the follow-up timer is dropped; the subscription is not
        // stored.
        Observable
            .EveryApplicationFocus().Where(focus => focus).Subscribe(
                _ => {
                    DisposeTimer();
                });

        base.Initialize();
    }

    private void ManualSchedule()
    {
        if (CanSchedule())
            Schedule();
        else
        {
            if (!string.IsNullOrEmpty(LastScheduledID))
                NotificationManager.Instance.CancelLocalNotification(LastScheduledID);

            LastScheduledID = null;
        }
    }

    public override bool CanSchedule()
    {
        return (base.CanSchedule() &&
            m_dailyReward != null &&
            !m_dailyReward.Locked);
    }

    #endregion

    #region Scheduling

    protected override bool Schedule(bool forced = false)
    {
        if (!base.Schedule(forced))
            return false;

        //Cancel previous
        if (!string.IsNullOrEmpty(LastScheduledID))
            NotificationManager.Instance.CancelLocalNotification(LastScheduledID);

        LastScheduledID = null;

        var timeNow = MetaTimeManager.EarlyInstance.localNow;
        var dayTommorow = timeNow.AddDays(1.0);
        // Builds 18:00 local time on the day after now. Example: at Monday 10:00, the target is
        // Tuesday 18:00 and delta is 32 hours.
        var dayTommorow7pm = new DateTime(dayTommorow.Year, dayTommorow.Month, dayTommorow.Day, 18, 0, 0, 0,DateTimeKind.Local); //6 PM Tommorow
        var delta = (dayTommorow7pm - timeNow);
        DisposeTimer();

        // The timer fires one hour after the notification, at 33 hours in the example, and calls
        // ManualSchedule to queue the following day's notification.
        m_timer = Observable.Timer(delta + TimeSpan.FromHours(1)).Subscribe(_ => ManualSchedule());
        DevelopmentBase<Development>.Log($"Scheduling daily reward notification for {dayTommorow7pm}");
        LastScheduledID = NotificationManager.Instance.ScheduleLocalNotification(delta, Title, Content, Icon);
        // LastScheduledTime uses DateTime.Now, while the delay was computed from MetaTimeManager's
        // local time.
        LastScheduledTime = DateTime.Now;

        return !string.IsNullOrEmpty(LastScheduledID);
    }

    private void DisposeTimer()
    {
        m_timer?.Dispose();
    }
    #endregion
}
