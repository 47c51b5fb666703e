/*
 * Singleton that owns the device's local notifications through the VoxelBusters native plugin.
 * During initialization it clears and cancels everything, waits for the permissions and meta
 * managers, then collects every MetaLocalNotification meta object and initializes it. When the app
 * is paused or loses focus, it reschedules every cached notification, if notifications are enabled
 * in game. On resume or focus it clears and cancels them all, so notifications exist only while
 * the player is away.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AM;
using AM.MetaSystem;
using UnityEngine;
using VoxelBusters.NativePlugins;

[RequireComponent(typeof(NotificationPermissionsManager))]
public sealed class NotificationManager : Singleton<NotificationManager>
{
    #region Fields

    [SerializeField] private string m_defaultIcon = "DefaultNotificationIcon.png";

    private MetaLocalNotification[] m_notifications;
    private NotificationPermissionsManager m_permissions;
    /// <summary>
    /// The frame of the last reschedule; -1 means none has happened yet.
    /// </summary>
    int m_lastRescheduleFrame = -1;

    #endregion

    #region Properties

    /// <summary>
    /// True only within the frame that last rescheduled, so focus-lost and pause arriving in the
    /// same frame schedule once, not twice.
    /// </summary>
    public bool RescheduledRecently => Time.frameCount == m_lastRescheduleFrame;

    /// <summary>
    /// Returns null before the singleton exists, and also before OnInitialize has stored the
    /// permissions instance.
    /// </summary>
    public static NotificationPermissionsManager Permissions
    {
        get { return Instantiated == false ? null : EarlyInstance.m_permissions; }
    }

    #endregion

    [DevelopmentChannel("NotificationManager", Color = "yellow")]
    internal class Development : DevelopmentBase<Development>
    {
    }

    #region Initialization

    protected override IEnumerator OnInitialize()
    {
        // Native events are hooked first, and any notifications left over from a previous run are
        // cleared and cancelled before waiting.
        RegisterCallbacks();
        ClearNotifications();
        CancelAllLocalNotification();

        yield return NotificationPermissionsManager.WaitUntilInitialized();

        m_permissions = NotificationPermissionsManager.Instance;

        yield return MetaManager.WaitUntilInitialized();

        yield return base.OnInitialize();
    }

    protected override void OnAfterInitialize()
    {
        //Cache the notifications
        if (MetaManager.Initialized)
            m_notifications = Meta.Instance.FindObjects<MetaLocalNotification>();

        foreach (var notification in m_notifications)
            notification.Initialize();

        base.OnAfterInitialize();
    }

    #endregion

    #region Monobehaviour

    private void OnApplicationFocus(bool hasFocus)
    {
        Log($"OnApplicationFocus({hasFocus})");

        // Returning to the app removes both delivered and pending notifications; fresh ones are
        // scheduled on the next focus loss.
        if (hasFocus)
        {
            ClearNotifications();
            CancelAllLocalNotification();
            return;
        }

        //Set notifications
        if (m_notifications != null)
        {
            if (!RescheduledRecently && Permissions.AreNotificationsEnabledInGame)
                RescheduleLocalNotifications();
        }
    }

    private void OnApplicationPause(bool paused)
    {
        Log($"OnApplicationPause({paused})");

        // The same rule as focus: resuming wipes notifications, pausing schedules them.
        if (paused == false)
        {
            ClearNotifications();
            CancelAllLocalNotification();
            return;
        }

        //Set notifications
        if (m_notifications != null)
        {
            if (RescheduledRecently == false && Permissions.AreNotificationsEnabledInGame)
                RescheduleLocalNotifications();
        }
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Triggers a local notification.
    /// </summary>
    /// <param name="delay">Delay after the message will pop up.</param>
    /// <param name="title">The title of the notification message</param>
    /// <param name="content">The content of the notification message</param>
    /// <param name="icon">The icon of the notification message</param>
    /// <param name="userInfo">Custom key-value pairs for notification purpose</param>
    public string ScheduleLocalNotification(TimeSpan delay, string title, string content,
        string icon = null, IDictionary userInfo = null, CrossPlatformNotification.AndroidSpecificProperties android = null,
        CrossPlatformNotification.iOSSpecificProperties ios = null)
    {
        // Title and content are trimmed, and an empty or whitespace-only value throws
        // ArgumentNullException; the icon instead falls back to m_defaultIcon.
        title = title?.Trim();
        if (string.IsNullOrEmpty(title))
            throw new ArgumentNullException(nameof(title));

        content = content?.Trim();
        if (string.IsNullOrEmpty(content))
            throw new ArgumentNullException(nameof(content));

        icon = icon?.Trim();
        if (string.IsNullOrEmpty(icon))
            icon = m_defaultIcon;

        userInfo = userInfo ?? new Dictionary<string, string>();
        ios = ios ?? new CrossPlatformNotification.iOSSpecificProperties();

        android = android ?? new CrossPlatformNotification.AndroidSpecificProperties();
        android.ContentTitle = title;
        android.LargeIcon = icon;
        // The Android tag is a hash of the content, so two notifications with identical text get
        // the same tag.
        android.Tag = CalculateHash(content).ToString();
        android.TickerText = title;

        var notification = new CrossPlatformNotification();
        notification.AlertBody = content;
        // The fire date is device local time plus the delay, taken at the moment of this call.
        notification.FireDate = DateTime.Now.Add(delay);
        notification.RepeatInterval = eNotificationRepeatInterval.NONE;
        notification.UserInfo = userInfo;
        notification.iOSProperties = ios;
        notification.AndroidProperties = android;

        // The returned id is what CancelLocalNotification needs later; callers store it as
        // LastScheduledID.
        var id = NPBinding.NotificationService.ScheduleLocalNotification(notification);
        Log("Scheduled local notification with id " + id);

        return id;
    }

    /// <summary>
    /// Multiply-add hash over UTF-16 code units, starting from a fixed seed. ulong arithmetic wraps
    /// in the default unchecked context, so long strings do not overflow into an exception; an
    /// empty string returns the seed.
    /// </summary>
    private static ulong CalculateHash(string read)
    {
        ulong hashedValue = 3074457345618258791ul;

        for (var i = 0; i < read.Length; i++)
        {
            hashedValue += read[i];
            hashedValue *= 3074457345618258799ul;
        }

        return hashedValue;
    }

    public void CancelLocalNotification(string _notificationID)
    {
        Log("Canceling local notification with ID " + _notificationID);
        NPBinding.NotificationService.CancelLocalNotification(_notificationID);
    }

    public void CancelAllLocalNotification()
    {
        Log("Canceling all local notifications.");
        NPBinding.NotificationService.CancelAllLocalNotification();
    }

    /// <summary>
    /// Does nothing before OnAfterInitialize has cached the notifications. Forced calls use
    /// ForceSchedule on each notification, and normal calls use TryToSchedule.
    /// </summary>
    public void RescheduleLocalNotifications(bool forced = false)
    {
        if (m_notifications == null)
            return;

        // Recorded before scheduling, so RescheduledRecently blocks a second pass in this frame
        // even if a notification throws.
        m_lastRescheduleFrame = Time.frameCount;

        Log($"Rescheduling {m_notifications.Length} notifications.");

        //Schedule new notifications.
        foreach (var notification in m_notifications)
        {
            if (forced)
                notification.ForceSchedule();
            else
                notification.TryToSchedule();
        }
    }

    public void ClearNotifications()
    {
        NPBinding.NotificationService.ClearNotifications();
    }

    #endregion

    #region Helpers

    private void Log(string message)
    {
        DevelopmentBase<Development>.Log(message ?? "");
    }

    private void LogError(string message)
    {
        DevelopmentBase<Development>.Log(message ?? "");
    }

    #endregion

    #region Callbacks

    /// <summary>
    /// Each handler only logs the event; none of them changes scheduling.
    /// </summary>
    private void RegisterCallbacks()
    {
        NotificationService.DidFinishRegisterForRemoteNotificationEvent += DidFinishRegisterForRemoteNotificationEvent;
        NotificationService.DidLaunchWithLocalNotificationEvent += DidLaunchWithLocalNotificationEvent;
        NotificationService.DidLaunchWithRemoteNotificationEvent += DidLaunchWithRemoteNotificationEvent;
        NotificationService.DidReceiveLocalNotificationEvent += DidReceiveLocalNotificationEvent;
        NotificationService.DidReceiveRemoteNotificationEvent += DidReceiveRemoteNotificationEvent;
    }

    /// <summary>
    /// Removes the same five handlers that RegisterCallbacks adds.
    /// </summary>
    private void UnregisterCallbacks()
    {
        NotificationService.DidFinishRegisterForRemoteNotificationEvent -= DidFinishRegisterForRemoteNotificationEvent;
        NotificationService.DidLaunchWithLocalNotificationEvent -= DidLaunchWithLocalNotificationEvent;
        NotificationService.DidLaunchWithRemoteNotificationEvent -= DidLaunchWithRemoteNotificationEvent;
        NotificationService.DidReceiveLocalNotificationEvent -= DidReceiveLocalNotificationEvent;
        NotificationService.DidReceiveRemoteNotificationEvent -= DidReceiveRemoteNotificationEvent;
    }

    private void DidReceiveRemoteNotificationEvent(CrossPlatformNotification _notification)
    {
        Log("[NotificationManager] DidReceiveRemoteNotificationEvent " + _notification.AlertBody);
    }

    private void DidReceiveLocalNotificationEvent(CrossPlatformNotification _notification)
    {
        Log("[NotificationManager] DidReceiveLocalNotificationEvent " + _notification.AlertBody);
    }

    private void DidLaunchWithRemoteNotificationEvent(CrossPlatformNotification _notification)
    {
        Log("[NotificationManager] DidLaunchWithRemoteNotificationEvent " + _notification.AlertBody);
    }

    private void DidLaunchWithLocalNotificationEvent(CrossPlatformNotification _notification)
    {
        Log("[NotificationManager] DidLaunchWithLocalNotificationEvent " + _notification.AlertBody);
    }

    private void DidFinishRegisterForRemoteNotificationEvent(string _devicetoken, string _error)
    {
        Log("[NotificationManager] DidFinishRegisterForRemoteNotificationEvent e:" + _error + " dt:" + _devicetoken);
    }

    #endregion
}
