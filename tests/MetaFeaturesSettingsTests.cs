/*
 * Each test builds the window prefabs it needs by adding the window component to a prefab and
 * storing its parts in the component's private fields by name. It then starts the game on the map
 * and drives the windows as a player would, by flipping toggles, invoking button clicks and
 * pressing the Cancel button. Results are read from the audio, notification, locale and
 * preferences singletons, from window states, and from Application.OpenedUrls, which every test
 * starts empty. Dispose clears the static quit flag, so a test that quits the game leaves no mark
 * on the next one.
 */
using System.Linq;
using AM.AudioSystem;
using AM.LocaleSystem;
using AM.WindowSystem;
using MetaModel;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>Settings (music, sound, notifications, name, language, rate), the rate prompt and quitting.</summary>
	public class MetaFeaturesSettingsTests : MetaFeaturesTest
	{
		/// <summary>
		/// xUnit creates a new instance for each test, so this clear runs before every test. The
		/// rate prompt test's Assert.Empty and each Last() therefore see only URLs this test
		/// opened.
		/// </summary>
		public MetaFeaturesSettingsTests() { Application.OpenedUrls.Clear(); }

		public override void Dispose()
		{
			// The flag is static, so without the reset below it would stay set for later tests run
			// in the same process.
			base.Dispose();
			// Quitting marks every singleton as gone for good, as Unity's quit does; the next test's world is a new start.
			typeof(AM.Singleton).GetField("s_IsApplicationQuiting", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, false);
		}

		/// <summary>MetaWindow_Settings as its prefab holds it: the toggles and buttons it names.</summary>
		static void SettingsPrefab()
		{
			// Field names are passed as strings, so renaming a field of MetaWindow_Settings breaks
			// this wiring only when the test runs.
			var prefab = WindowPrefab<MetaWindow_Settings>();
			var window = prefab.AddComponent<MetaWindow_Settings>();
			SetField(window, "m_musicButton", Part<Toggle>(prefab, "Music"));
			SetField(window, "m_sfxButton", Part<Toggle>(prefab, "Sound"));
			SetField(window, "m_notificationButton", Part<Toggle>(prefab, "Notifications"));
			SetField(window, "m_rateButton", Part<Button>(prefab, "Rate"));
			SetField(window, "m_changeNameButton", Part<Button>(prefab, "Name"));
			SetField(window, "m_changeLanguageButton", Part<Button>(prefab, "Language"));

			var name = WindowPrefab<MetaWindow_NameObject>();
			var nameWindow = name.AddComponent<MetaWindow_NameObject>();
			SetField(nameWindow, "m_inputField", Part<InputField>(name, "Input"));
			SetField(nameWindow, "m_okButtons", new[] { Part<Button>(name, "Ok") });

			var language = WindowPrefab<MetaWindow_Language>();
			var languageWindow = language.AddComponent<MetaWindow_Language>();
			Toggle english = Part<Toggle>(language, "en"), chinese = Part<Toggle>(language, "zh-Hans");
			// The two entries go in this order: index 0 is en and index 1 is zh-Hans. The loop
			// below and LocaleToggle both rely on that order.
			Set(languageWindow, "{\"m_localeButtons\": [{\"LocaleCode\": \"en\"}, {\"LocaleCode\": \"zh-Hans\"}]}");
			var buttons = (System.Array)GetField(languageWindow, "m_localeButtons");
			for (int i = 0; i < buttons.Length; i++)
			{
				var entry = buttons.GetValue(i);
				entry.GetType().GetField("Toggle").SetValue(entry, i == 0 ? english : chinese);
				// Array.GetValue returns a boxed copy if the entry type is a struct, so the entry
				// is written back after its Toggle is set. For a class entry this store does no
				// harm.
				buttons.SetValue(entry, i);
			}
		}

		static Toggle LocaleToggle(System.Array toggles, int index)
		{
			var entry = toggles.GetValue(index);
			return (Toggle)entry.GetType().GetField("Toggle").GetValue(entry);
		}

		static T Child<T>(Window window, string name) where T : Component
		{
			// The true argument includes inactive children. Single throws unless exactly one
			// component of type T has this name, so part names must be unique per type within the
			// window.
			return window.GetComponentsInChildren<T>(true).Single(c => c.name == name);
		}

		[Fact]
		public void Settings_ToggleMusicAndSound_RenameThePlayer_SwitchTheLanguage_AndRateInTheStore()
		{
			SettingsPrefab();
			StartOnMap();
			// Touching EarlyInstance creates these singletons now, so the wait below has a
			// NotificationManager to watch; Log() becomes the failure message.
			_ = LocaleSystem.EarlyInstance;
			_ = NotificationManager.EarlyInstance;
			Assert.True(RunUntil(() => NotificationManager.Initialized), Log());
			Assert.True(AudioManager.MusicAllowed && AudioManager.SoundAllowed);
			var settings = Open<MetaWindow_Settings>();

			Toggle music = Child<Toggle>(settings, "Music"), sound = Child<Toggle>(settings, "Sound");
			Assert.True(music.isOn);
			// Setting isOn raises the toggle's onValueChanged at once, so each assert reads the
			// audio flags without running a frame. Music and sound change independently of each
			// other.
			music.isOn = false;
			Assert.False(AudioManager.MusicAllowed);
			Assert.True(AudioManager.SoundAllowed);
			sound.isOn = false;
			Assert.False(AudioManager.SoundAllowed);
			music.isOn = true;
			Assert.True(AudioManager.MusicAllowed);

			var notifications = Child<Toggle>(settings, "Notifications");
			var permissions = NotificationManager.Permissions;
			Assert.Equal(permissions.AreNotificationsEnabled(), notifications.isOn);
			bool inGame = permissions.AreNotificationsEnabledInGame;
			// Flipping the toggle flips the in-game flag, and the toggle still equals
			// AreNotificationsEnabled() afterwards, as it did before.
			notifications.isOn = !notifications.isOn;
			Assert.NotEqual(inGame, permissions.AreNotificationsEnabledInGame);
			Assert.Equal(permissions.AreNotificationsEnabled(), notifications.isOn);

			Child<Button>(settings, "Rate").onClick.Invoke();
			// The store link is the market scheme followed by the app's identifier; Last() takes
			// the newest URL opened.
			Assert.Equal("market://details?id=" + Application.identifier, Application.OpenedUrls.Last());

			Child<Button>(settings, "Name").onClick.Invoke();
			var rename = WindowManager.Instance.GetOpenWindow<MetaWindow_NameObject>();
			Assert.True(RunUntil(() => rename.state == Window.State.Opened));
			var input = rename.GetComponentInChildren<InputField>();
			Assert.Equal(MetaPreferences.Instance.ObjectName, input.text);
			input.text = "Aria";
			// GetComponentInChildren returns the first Button in the window's hierarchy, which the
			// test takes as the Ok button.
			rename.GetComponentInChildren<Button>().onClick.Invoke();
			Assert.True(RunUntil(() => rename.state == Window.State.Closed));
			Assert.Equal("Aria", MetaPreferences.Instance.ObjectName);

			var locales = LocaleSystem.Instance;
			Child<Button>(settings, "Language").onClick.Invoke();
			var language = WindowManager.Instance.GetOpenWindow<MetaWindow_Language>();
			Assert.True(RunUntil(() => language.state == Window.State.Opened));
			var toggles = (System.Array)GetField(language, "m_localeButtons");
			Toggle english = LocaleToggle(toggles, 0), chinese = LocaleToggle(toggles, 1);
			Assert.Equal(locales.currentLocale.localeCode == "en", english.isOn);
			chinese.isOn = true;
			// Turning the zh-Hans toggle on is expected to move the current locale to zh-Hans
			// within the bound given to RunUntil.
			Assert.True(RunUntil(() => locales.currentLocale.localeCode == "zh-Hans", 5));
		}
	

		/// <summary>MetaWindow_EnjoyGame and its MetaWindow_Feedback as their prefabs hold them.</summary>
		static void RatePromptPrefabs()
		{
			var prefab = WindowPrefab<MetaWindow_EnjoyGame>();
			var window = prefab.AddComponent<MetaWindow_EnjoyGame>();
			SetField(window, "m_rateButton", Part<Button>(prefab, "Rate"));
			// m_noButtons is an array; the prompt's single No button leads to the feedback window.
			SetField(window, "m_noButtons", new[] { Part<Button>(prefab, "No") });

			var feedback = WindowPrefab<MetaWindow_Feedback>();
			var feedbackWindow = feedback.AddComponent<MetaWindow_Feedback>();
			SetField(feedbackWindow, "m_positiveCloseButtons", new[] { Part<Button>(feedback, "Send") });
			// Send is a positive close and Close is a negative one; the test shows that only Send
			// turns the prompt off.
			SetField(feedbackWindow, "m_negativeCloseButtons", new[] { Part<Button>(feedback, "Close") });
		}

		[Fact]
		public void RatePrompt_RateGoesToTheStore_FeedbackOpensItsForm_EachStopsThePrompt_AndADeclinedFeedbackDoesNot()
		{
			RatePromptPrefabs();
			StartOnMap();
			var preferences = MetaPreferences.Instance;

			var prompt = Open<MetaWindow_EnjoyGame>();
			Child<Button>(prompt, "No").onClick.Invoke();
			var feedback = WindowManager.Instance.GetOpenWindow<MetaWindow_Feedback>();
			Assert.True(RunUntil(() => feedback.state == Window.State.Opened));
			Child<Button>(feedback, "Close").onClick.Invoke();
			Assert.True(RunUntil(() => prompt.state == Window.State.Closed));
			// Declining the feedback keeps EnjoyGameWindowAllow true and opens no URL, so the
			// prompt stays allowed.
			Assert.True(preferences.EnjoyGameWindowAllow);
			Assert.Empty(Application.OpenedUrls);

			prompt = Open<MetaWindow_EnjoyGame>();
			Child<Button>(prompt, "No").onClick.Invoke();
			feedback = WindowManager.Instance.GetOpenWindow<MetaWindow_Feedback>();
			Assert.True(RunUntil(() => feedback.state == Window.State.Opened));
			Child<Button>(feedback, "Send").onClick.Invoke();
			Assert.True(RunUntil(() => prompt.state == Window.State.Closed));
			// Sending feedback closes the prompt and sets EnjoyGameWindowAllow to false.
			Assert.False(preferences.EnjoyGameWindowAllow);

			// The flag is set back to true by hand, so the Rate path can be shown to clear it on
			// its own.
			preferences.EnjoyGameWindowAllow = true;
			prompt = Open<MetaWindow_EnjoyGame>();
			Child<Button>(prompt, "Rate").onClick.Invoke();
			Assert.True(RunUntil(() => prompt.state == Window.State.Closed));
			Assert.False(preferences.EnjoyGameWindowAllow);
			Assert.Equal("market://details?id=" + Application.identifier, Application.OpenedUrls.Last());
		}

		[Fact]
		public void BackOnTheMapGoesToTheMenu_BackThereAsksToQuit_AndQuitEndsTheGame()
		{
			var prefab = WindowPrefab<MetaWindow_QuitGame>();
			SetField(prefab.AddComponent<MetaWindow_QuitGame>(), "m_quitButton", Part<Button>(prefab, "Quit"));
			StartOnMap();
			Assert.True(RunUntil(() => AM.Utils.InputManager.Initialized));

			PressBack();
			// Back on the map switches the screen to the menu and opens no window.
			Assert.True(RunUntil(() => CanvasScreenManager.Instance.Current is CanvasScreenMenu));
			Assert.Null(WindowManager.Instance.GetTopWindow());
			EngineLoop.RunFrames(30);

			PressBack();
			// The second Back, pressed on the menu, opens the quit window instead of changing
			// screens.
			var quit = WindowManager.Instance.GetOpenWindow<MetaWindow_QuitGame>();
			Assert.NotNull(quit);
			Assert.True(RunUntil(() => quit.state == Window.State.Opened));
			Assert.False(EngineLoop.HasQuit);
			quit.GetComponentInChildren<Button>().onClick.Invoke();
			Assert.True(EngineLoop.HasQuit);
		}

		static void PressBack()
		{
			// Presses Cancel, then runs one frame so the press takes effect before the caller
			// checks anything.
			Input.PressButton("Cancel");
			EngineLoop.Frame();
		}
	}
}
