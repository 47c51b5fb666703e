// Stand-in for VoxelBusters Cross Platform Native Plugins' NotificationService and NotificationType: the device's
// notification centre, not rebuilt. It keeps what is scheduled (each under a new id) until it is cancelled, and the
// notification types registered; nothing is shown and no remote notification arrives, so its events never fire here.
using System.Collections.Generic;

namespace VoxelBusters.NativePlugins
{
	[System.Flags]
	public enum NotificationType
	{
		Badge = 1,
		Alert = 4
	}

	public class NotificationService
	{
		public delegate void RegisterForRemoteNotificationCompletion(string deviceToken, string error);
		public delegate void ReceivedNotificationResponse(CrossPlatformNotification notification);

		public static event RegisterForRemoteNotificationCompletion DidFinishRegisterForRemoteNotificationEvent;
		public static event ReceivedNotificationResponse DidLaunchWithLocalNotificationEvent;
		public static event ReceivedNotificationResponse DidLaunchWithRemoteNotificationEvent;
		public static event ReceivedNotificationResponse DidReceiveLocalNotificationEvent;
		public static event ReceivedNotificationResponse DidReceiveRemoteNotificationEvent;

		readonly Dictionary<string, CrossPlatformNotification> m_scheduled = new Dictionary<string, CrossPlatformNotification>();
		NotificationType m_registered;
		int m_nextId;

		internal NotificationService() { }

		/// <summary>Stand-in only: the local notifications scheduled and not cancelled, by id.</summary>
		public IReadOnlyDictionary<string, CrossPlatformNotification> ScheduledLocalNotifications { get { return m_scheduled; } }

		public void RegisterNotificationTypes(NotificationType types) { m_registered = types; }
		public NotificationType EnabledNotificationTypes() { return m_registered; }

		public string ScheduleLocalNotification(CrossPlatformNotification notification)
		{
			var id = (++m_nextId).ToString();
			m_scheduled[id] = notification;
			return id;
		}

		public void CancelLocalNotification(string notificationID)
		{
			if (notificationID != null) m_scheduled.Remove(notificationID);
		}

		public void CancelAllLocalNotification() { m_scheduled.Clear(); }

		/// <summary>Clears the notifications shown in the notification bar: none are shown here.</summary>
		public void ClearNotifications() { }
	}
}
