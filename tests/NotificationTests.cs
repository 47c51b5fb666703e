/*
 * Checks the notification manager against the shared NotificationService. The constructor clears
 * scheduled notifications, builds the meta scene and registers the notifications window prefab,
 * wiring its button and texts into private fields through Set. Start creates the locale system,
 * window manager, controllers and notification manager by touching their EarlyInstance and waits
 * for both managers to be initialized. Pause and the focus messages are sent through EngineLoop,
 * and Scheduled finds a notification by its Android title. The tests cover scheduling on pause and
 * cancelling on resume, de-duplication and forcing, argument checks and the one-time permission
 * prompt.
 */
using System;
using System.Linq;
using AM.LocaleSystem;
using AM.MetaSystem;
using AM.WindowSystem;
using MetaModel;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VoxelBusters.NativePlugins;
using Xunit;

namespace Game.Tests
{
	public class NotificationTests : GameObjectsTest
	{
		/// <summary>
		/// A PlayerPrefs key that tests set to 0 to switch notifications off in game before
		/// starting.
		/// </summary>
		const string EnabledInGame = "LANDABEX_NOTIFICATION_MANAGER_ENABLED_NOTIFICATIONS";

		static NotificationService Service => NPBinding.NotificationService;

		/// <summary>The notification centre as new; the game started in its meta scene with the notification manager
		/// and the managers it waits for; the notifications window's prefab with its accept button and texts.</summary>
		public NotificationTests()
		{
			// The service is a static binding that all tests share, so it is cleared both here and
			// in Dispose.
			Service.CancelAllLocalNotification();
			BuildMetaScene();
			var prefab = Resources.AddPrefab("Assets/_Bundles/UI/UI_Commons/Prefabs/MetaWindows/System/MetaWindow_Notifications");
			var window = prefab.AddComponent<MetaWindow_Notifications>();
			Set(window, "m_acceptButton", Child("Accept", prefab.transform, true).AddComponent<Button>());
			Set(window, "m_title", Child("Title", prefab.transform, true).AddComponent<TextMeshProUGUI>());
			Set(window, "m_information", Child("Information", prefab.transform, true).AddComponent<TextMeshProUGUI>());
		}

		public override void Dispose()
		{
			Service.CancelAllLocalNotification();
			base.Dispose();
		}

		static NotificationManager Start()
		{
			// ToString is called only so that reading EarlyInstance creates each singleton.
			LocaleSystem.EarlyInstance.ToString();
			WindowManager.EarlyInstance.ToString();
			MetaControllers.EarlyInstance.ToString();
			var manager = NotificationManager.EarlyInstance;
			Assert.True(RunUntil(() => NotificationManager.Initialized && MetaControllers.Initialized));
			return manager;
		}

		static void Pause(bool paused) { EngineLoop.SendApplicationMessage("OnApplicationPause", paused); }

		static CrossPlatformNotification Scheduled(string title)
		{
			// Returns null when no notification has the title, and throws if two have it.
			return Service.ScheduledLocalNotifications.Values.SingleOrDefault(n => n.AndroidProperties.ContentTitle == title);
		}

		[Fact]
		public void Pausing_SchedulesTheNotifications_ResumingCancelsThem()
		{
			Start();
			// Lives are no longer full, so pausing also schedules "Lives are full".
			MetaControllers.Instance.Lives.Take(2);

			Pause(true);
			var inactivity = Scheduled("We miss you!");
			Assert.NotNull(inactivity);
			Assert.Equal("Your island is waiting for you.", inactivity.AlertBody);
			var tomorrow = DateTime.Now.Date.AddDays(1);
			// The inactivity notice fires at 18:00 local time tomorrow, within 5 seconds.
			Assert.Equal(tomorrow.AddHours(18), inactivity.FireDate, TimeSpan.FromSeconds(5));
			var lives = Scheduled("Lives are full");
			Assert.NotNull(lives);
			// The lives notice fires when a full refill would be done: now plus MaxRefillTimeSpan.
			Assert.Equal(DateTime.Now + MetaControllers.Instance.Lives.MaxRefillTimeSpan, lives.FireDate, TimeSpan.FromSeconds(5));
			// Every notification the shipped data hold, each with its texts.
			var shipped = MetaManager.Instance.FindObjects<MetaLocalNotification>();
			Assert.Equal(shipped.Length, Service.ScheduledLocalNotifications.Count);
			foreach (var notification in shipped) Assert.Equal(notification.Content, Scheduled(notification.Title)?.AlertBody);

			Pause(false);
			Assert.Empty(Service.ScheduledLocalNotifications);
		}

		[Fact]
		public void Rescheduling_FocusLossAndPauseInOneFrameScheduleOnce_FullLivesNeedNoNotice_UnlessForced_SwitchedOffNothing()
		{
			var manager = Start();
			// Focus loss schedules the one notification that full lives allow. A pause in the same
			// frame leaves the same single key, so nothing is scheduled twice.
			EngineLoop.SendApplicationMessage("OnApplicationFocus", false);
			var scheduled = Service.ScheduledLocalNotifications.Keys.Single();
			Pause(true);
			Assert.Equal(new[] { scheduled }, Service.ScheduledLocalNotifications.Keys);
			Assert.NotNull(Scheduled("We miss you!"));
			Pause(false);

			// forced schedules the lives notice even though lives are full, giving 2 in all.
			// Regaining focus cancels both.
			manager.RescheduleLocalNotifications(forced: true);
			Assert.NotNull(Scheduled("Lives are full"));
			Assert.Equal(2, Service.ScheduledLocalNotifications.Count);
			EngineLoop.SendApplicationMessage("OnApplicationFocus", true);
			Assert.Empty(Service.ScheduledLocalNotifications);

			// The frame lets the setting take effect; after it, pausing schedules nothing.
			NotificationManager.Permissions.AreNotificationsEnabledInGame = false;
			EngineLoop.RunFrames(1);
			Pause(true);
			Assert.Empty(Service.ScheduledLocalNotifications);
		}

		[Fact]
		public void ScheduleLocalNotification_RejectsBlankTexts_TrimsThem_DefaultsTheIcon_AndTagsByContent()
		{
			var manager = Start();
			// A title of only whitespace or a null body throws ArgumentNullException, and nothing
			// is scheduled.
			Assert.Throws<ArgumentNullException>(() => manager.ScheduleLocalNotification(TimeSpan.FromHours(1), "  ", "Come back"));
			Assert.Throws<ArgumentNullException>(() => manager.ScheduleLocalNotification(TimeSpan.FromHours(1), "Hi", null));
			Assert.Empty(Service.ScheduledLocalNotifications);

			// The returned value is the key into ScheduledLocalNotifications. Titles and bodies
			// are trimmed, and a missing icon becomes DefaultNotificationIcon.png.
			var first = Service.ScheduledLocalNotifications[manager.ScheduleLocalNotification(TimeSpan.FromHours(1), " Hi ", "Come back ")];
			var second = Service.ScheduledLocalNotifications[manager.ScheduleLocalNotification(TimeSpan.FromHours(2), "Hello", "Come back", "egg.png")];
			Assert.Equal("Hi", first.AndroidProperties.ContentTitle);
			Assert.Equal("Come back", first.AlertBody);
			Assert.Equal("DefaultNotificationIcon.png", first.AndroidProperties.LargeIcon);
			Assert.Equal("egg.png", second.AndroidProperties.LargeIcon);
			// Both bodies are "Come back" after trimming, and both notifications carry the same
			// tag.
			Assert.Equal(first.AndroidProperties.Tag, second.AndroidProperties.Tag);
			Assert.Equal(DateTime.Now.AddHours(2), second.FireDate, TimeSpan.FromSeconds(5));
		}

		[Fact]
		public void PermissionPrompt_OnceTheNameIsChosen_WhenSwitchedOffInGame_AcceptTurnsThemOn_AndItIsAskedOnce()
		{
			// Notifications are switched off before start, one of the prompt's conditions. Until a
			// name is chosen, no prompt opens even after 60 frames.
			PlayerPrefs.SetInt(EnabledInGame, 0);
			Start();
			WaitForMap();
			EngineLoop.RunFrames(60);
			Assert.Null(WindowManager.Instance.GetOpenWindow<MetaWindow_Notifications>());

			// Choosing a name triggers the PermissionNameChosen checkpoint. The prompt is waited
			// for over up to 90 frames until it is fully open.
			MetaPreferences.Instance.ObjectName = "Ana";
			MetaWindow_Notifications prompt = null;
			Assert.True(RunUntil(() => (prompt = WindowManager.Instance.GetOpenWindow<MetaWindow_Notifications>()) != null && prompt.state == Window.State.Opened, 90));
			Assert.Equal("Stay in touch", ((TextMeshProUGUI)Get(prompt, "m_title")).text);
			Assert.True(Find<NotificationPermissionCheckpoint>("PermissionNameChosen").Triggered);

			// Accepting closes the prompt, turns notifications on in game and schedules the
			// inactivity notice.
			Click((Button)Get(prompt, "m_acceptButton"));
			Assert.True(RunUntil(() => prompt.state == Window.State.Closed));
			Assert.True(NotificationManager.Permissions.AreNotificationsEnabledInGame);
			Assert.NotNull(Scheduled("We miss you!"));

			// Notifications are switched off again and the state saved before the restart. No
			// prompt appears after it, so the prompt is asked only once.
			PlayerPrefs.SetInt(EnabledInGame, 0);
			Meta.Instance.ForceSave();
			EngineLoop.Reset();
			Start();
			WaitForMap();
			EngineLoop.RunFrames(90);
			Assert.Null(WindowManager.Instance.GetOpenWindow<MetaWindow_Notifications>());
		}
	}
}
