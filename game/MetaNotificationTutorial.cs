/*
 * Schedules one local notification, delayed by the base Time value in seconds, while the tenth
 * main-path match-3 level is unfinished. Initialize finds that level by sorting main-path levels
 * by number and skipping nine. With fewer than ten levels it logs an error and CanSchedule stays
 * false.
 */
using System;
using System.Linq;
using AM;
using AM.MetaSystem;

/// <summary>
/// Notification scheduled while the tenth main path level is not finished.
/// </summary>
public sealed class MetaNotificationTutorial : MetaLocalNotification
{
    private MetaMatch3Level m_tenthLevel;

    public override string GetID() => "NOTIFICATION_TUTORIAL";

    public override void Initialize()
    {
        base.Initialize();
        m_tenthLevel = Meta.EarlyInstance
            .FindObjects<MetaMatch3Level>()
            .Where(l => l.m_path == MetaLevelPath.MainPath)
            .OrderBy(l => l.m_number)
            .Skip(9)
            .FirstOrDefault();
        if (m_tenthLevel == null)
        {
            Development.LogError("[Notification Manager] Can not setup tutorial notification - 10th M3 level not found.");
            return;
        }
    }

    public override bool CanSchedule() => base.CanSchedule() && m_tenthLevel != null && !m_tenthLevel.Finished;

    protected override bool Schedule(bool forced = false)
    {
        if (!base.Schedule(forced))
        {
            return false;
        }

        // Any earlier notification is cancelled, so at most one stays pending.
        if (!string.IsNullOrEmpty(LastScheduledID))
        {
            Singleton<NotificationManager>.Instance.CancelLocalNotification(LastScheduledID);
        }
        LastScheduledID = null;

        LastScheduledID = Singleton<NotificationManager>.Instance.ScheduleLocalNotification(TimeSpan.FromSeconds(Time), Title, Content, Icon);
        // The scheduling time is taken from the system clock.
        LastScheduledTime = DateTime.Now;

        return !string.IsNullOrEmpty(LastScheduledID);
    }
}
