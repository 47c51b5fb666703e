/*
 * Keeps a single local notification pending for the lottery renewal, tracked by LastScheduledID.
 * Initialize validates the blocked window, finds the first lottery configuration and listens to
 * both of its renew-time properties; each change reschedules or cancels. Schedule cancels any
 * pending notification and delays the new one by the lottery's remaining time, moving a renewal
 * that lands inside a daily local-time blocked window to the window's end, or dropping it.
 */
using System;
using System.Linq;
using AM;
using AM.MetaSystem;
using UnityEngine;

/// <summary>
/// Notification for incoming lottery renewal.
/// </summary>
public sealed class MetaNotificationLottery : MetaLocalNotification
{
    /// <summary>
    /// What to do when the notification's local time falls inside the blocked window.
    /// </summary>
    private enum BlockedTimeBehaviour
    {
        CANCEL = 0,
        DELAY_TO_MAX = 1,
    }

    [SerializeField]
    private bool m_useBlockedTimeWindow = true;
    [SerializeField]
    private BlockedTimeBehaviour m_blockedBehaviour = BlockedTimeBehaviour.DELAY_TO_MAX;
    [SerializeField]
    private AM.Utils.TimeSpanSerialized m_minBlockedTime;
    [SerializeField]
    private AM.Utils.TimeSpanSerialized m_maxBlockedTime;

    private MetaLotteryConfiguration m_lottery;

    public override string GetID() => "NOTIFICATION_LOTTERY";

    public override void Initialize()
    {
        base.Initialize();
        var minTime = (TimeSpan)m_minBlockedTime;
        var maxTime = (TimeSpan)m_maxBlockedTime;
        // The blocked window is a same-day range, so a minimum not strictly below the maximum,
        // such as 22:00 to 06:00, is rejected instead of wrapping past midnight.
        if (m_useBlockedTimeWindow && minTime >= maxTime)
        {
            throw new ArgumentOutOfRangeException("Invalid blocked time range.");
        }
        // Only the first configuration is used; without one, CanSchedule stays false for good.
        m_lottery = Meta.EarlyInstance.FindObjects<MetaLotteryConfiguration>().FirstOrDefault();
        if (m_lottery == null)
        {
            Development.LogError("[Notification Manager] Can not setup lottery notifications - lottery meta object not found.");
            return;
        }
        MetaDispatcher.AddObjectPropertyListener(m_lottery, MetaProperties.NextRenewTime, OnRenewTimeChanged);
        MetaDispatcher.AddObjectPropertyListener(m_lottery, MetaProperties.NextDailyRenewTime, OnRenewTimeChanged);
    }

    private void OnRenewTimeChanged()
    {
        if (m_lottery == null)
        {
            return;
        }
        // One second or less left counts as already renewed, so the pending notification is
        // cancelled instead of rescheduled.
        if (m_lottery.TimeLeft.TotalSeconds > 1)
        {
            TryToSchedule();
        }
        else
        {
            if (!string.IsNullOrEmpty(LastScheduledID))
            {
                Singleton<NotificationManager>.Instance.CancelLocalNotification(LastScheduledID);
            }
            LastScheduledID = null;
        }
    }

    public override bool CanSchedule() => base.CanSchedule() && m_lottery != null && m_lottery.TimeLeft.TotalSeconds > 1;

    protected override bool Schedule(bool forced = false)
    {
        if (!base.Schedule(forced))
        {
            return false;
        }

        // Cancelling first keeps at most one lottery notification pending.
        if (!string.IsNullOrEmpty(LastScheduledID))
        {
            Singleton<NotificationManager>.Instance.CancelLocalNotification(LastScheduledID);
        }
        LastScheduledID = null;

        var currentTime = Singleton<MetaTimeManager>.Instance.utcNow;
        var renewTime = currentTime + m_lottery.TimeLeft;

        // Calculating notification delay
        var delay = m_lottery.TimeLeft;
        // The window bounds are built on the renewal's local calendar day from the hours, minutes
        // and seconds of the serialized spans; any day part of those spans is ignored.
        if (m_useBlockedTimeWindow)
        {
            // Get UTC datetime, convert to local and calculate blocked time range in local time
            var notifyVirtualTime = DateTime.SpecifyKind(renewTime, DateTimeKind.Utc);
            renewTime = notifyVirtualTime;
            var localTime = notifyVirtualTime.ToLocalTime();
            var minTime = (TimeSpan)m_minBlockedTime;
            var maxTime = (TimeSpan)m_maxBlockedTime;
            var minDateTime = new DateTime(localTime.Year, localTime.Month, localTime.Day, minTime.Hours, minTime.Minutes, minTime.Seconds, DateTimeKind.Local);
            var maxDateTime = new DateTime(localTime.Year, localTime.Month, localTime.Day, maxTime.Hours, maxTime.Minutes, maxTime.Seconds, DateTimeKind.Local);
            // If notification time fits range then reschedule
            if (localTime >= minDateTime && localTime < maxDateTime)
            {
                switch (m_blockedBehaviour)
                {
                    case BlockedTimeBehaviour.CANCEL:
                        // LastScheduledID is already cleared here, so CANCEL leaves nothing
                        // pending.
                        return false;
                    case BlockedTimeBehaviour.DELAY_TO_MAX:
                        // Example: a notification due at 02:30 local time with a maximum of 07:00
                        // is pushed back by 4h30m.
                        delay += maxDateTime - localTime;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        Development.Log(string.Format("Rescheduling lottery notification. Time now: {0} Renew time: {1} Delay: {2}", currentTime, renewTime, delay));

        // LastScheduledTime records when scheduling happened, not the renewal time, and success
        // depends only on getting back a non-empty ID.
        LastScheduledID = Singleton<NotificationManager>.Instance.ScheduleLocalNotification(delay, Title, Content, Icon);
        LastScheduledTime = currentTime;

        return !string.IsNullOrEmpty(LastScheduledID);
    }
}
