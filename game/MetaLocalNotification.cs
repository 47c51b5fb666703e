/*
 * The abstract base for local notifications read from the "Notifications" workbook. Title and
 * content are drawn at random from localized arrays on each read. TryToSchedule first checks
 * CanSchedule, which defaults to Enabled, while ForceSchedule skips that check. Both go through
 * Schedule, whose base version only verifies that the notification and permission managers are
 * ready and that notifications are allowed in game.
 */
using System;
using AM.LocaleSystem;
using AM.MetaSystem;
using AM.Workbook;
using SRF;
using UnityEngine;

[WorkbookLoad("Notifications")]
[WorkbookAssetPath("Notifications")]
public abstract class MetaLocalNotification : MetaObject
{
    [SerializeField]
    LocaleString[] m_content;

    [SerializeField]
    bool m_enabled;

    [SerializeField]
    string m_icon;
    [SerializeField]
    float m_time;
    [SerializeField]
    LocaleString[] m_title;

    /// <summary>
    /// Each access picks a fresh random entry, so two reads can return different text.
    /// </summary>
    public string Title => m_title.Random();

    public string Content => m_content.Random();

    public string Icon => m_icon;

    public bool Enabled
    {
        get => m_enabled;
        set => m_enabled = value;
    }

    public float Time
    {
        get => m_time;
        set => m_time = value;
    }

    public string LastScheduledID { get; protected set; }

    public DateTime LastScheduledTime { get; protected set; }

    public bool Initialized { get; private set; }

    public virtual void Initialize()
    {
        Initialized = true;
    }

    public virtual bool CanSchedule() => Enabled;

    public virtual bool TryToSchedule()
    {
        if (!CanSchedule())
            return false;
        return Schedule();
    }

    public virtual bool ForceSchedule()
    {
        // The base Schedule ignores the forced flag, so a forced call still needs both managers
        // and the in-game permission.
        return Schedule(true);
    }
    
    protected virtual bool Schedule(bool forced = false)
    {
        // Missing managers throw, while disabled in-game notifications just return false.
        if (!NotificationManager.Initialized)
        {
            throw new InvalidOperationException("NotificationManager is not initialized - can't schedule notification.");
        }

        if (!NotificationPermissionsManager.Initialized)
        {
            throw new InvalidOperationException(
                "NotificationPermissionsManager is not initialized - can't schedule notification.");
        }

        if (!NotificationPermissionsManager.Instance.AreNotificationsEnabledInGame)
        {
            return false;
        }

        return true;
    }
    
    public abstract string GetID();
}
