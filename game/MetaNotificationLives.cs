/*
 * Keeps a "lives refilled" notification in step with the lives resource. The notification may be
 * scheduled only while lives are below the limit, and with unlimited energy only if it runs out
 * within the maximum refill time. Property listeners cancel a pending notification as soon as
 * lives are full or unlimited energy is granted.
 */
using System;
using AM.MetaSystem;

public sealed class MetaNotificationLives : MetaLocalNotification
{
    /// <summary>
    /// Read through EarlyInstance on each access, so it assumes the meta controllers singleton
    /// exists whenever this notification is used.
    /// </summary>
    private RenewableResourceController LivesCtrl => MetaControllers.EarlyInstance.Lives;

    public override string GetID () { return "NOTIFICATION_LIVES"; }

    #region Initialization

    public override void Initialize()
    {
        base.Initialize();

        var ro = LivesCtrl.GetObject();
        if (MetaManager.Initialized && ro != null)
        {
            // Listeners are added only if the meta system is ready and a lives object exists;
            // otherwise only the scheduling checks guard this notification.
            MetaDispatcher.AddObjectPropertyListener(ro, MetaProperties.Count,OnLivesCountChanged);
            MetaDispatcher.AddObjectPropertyListener(ro, MetaProperties.UnlimitedEnergyEndTime,OnUnlimitedEnergyChange);
        }
    }
    private void OnUnlimitedEnergyChange()
    {
        var lives = LivesCtrl.GetObject();
        if (lives == null)
            return;
        
        if (lives.UnlimitedEnergy)
        {
            //Cancel previous
            if (!string.IsNullOrEmpty(LastScheduledID))
                NotificationManager.Instance.CancelLocalNotification(LastScheduledID);
            
            LastScheduledID = null;   
        }
    }
    private void OnLivesCountChanged()
    {
        var lives = LivesCtrl.GetObject();
        if (lives == null)
            return;

        // Lives at or above the limit make a refill reminder pointless, so the pending one is
        // withdrawn.
        if (lives.Count >= lives.Limit || lives.UnlimitedEnergy)
        {
            //Cancel previous
            if (!string.IsNullOrEmpty(LastScheduledID))
                NotificationManager.Instance.CancelLocalNotification(LastScheduledID);

            LastScheduledID = null;

        }
    }

    public override bool CanSchedule()
    {
        var lives = LivesCtrl.GetObject();

        // With unlimited energy active, scheduling is still allowed if it ends within
        // MaxRefillTimeSpan. Example: 10 minutes of unlimited energy left with a 30 minute max
        // refill time passes this check.
        return (base.CanSchedule() &&
                lives != null &&
                lives.Count < lives.Limit &&
                (!lives.UnlimitedEnergy || lives.UnlimitedEnergyRemainingTime <= LivesCtrl.MaxRefillTimeSpan));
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
        // The delay is always the full MaxRefillTimeSpan, not the time left until lives actually
        // refill.
        LastScheduledID = NotificationManager.Instance.ScheduleLocalNotification(LivesCtrl.MaxRefillTimeSpan, Title, Content, Icon);
        LastScheduledTime = DateTime.Now;

        return !string.IsNullOrEmpty(LastScheduledID);
    }

    #endregion
}
