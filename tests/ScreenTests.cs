/*
 * Drives a screen manager built on an inactive object, so that its prefab and HUD fields can be
 * set by reflection before Unity's activation callbacks run. `StartManager` then activates it and
 * waits for the first screen, a `MapScreen`, to reach `Opened`. The screen prefabs are left
 * inactive, and only the HUD prefab is active. The tests check that a switch hides the old screen,
 * shows the new one, notifies the HUD and the `ScreenSwitched` event, and that going back works.
 * They also check that a supplied stack replaces the history, that switching to a screen deeper in
 * the history returns to it, and that a switch to the current or an unknown screen does nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using AM.ScreenSystem;
using UnityEngine;
using Xunit;
using Screen = AM.ScreenSystem.Screen;

namespace Game.Tests
{
	public class ScreenTests : EngineTest
	{
		public class TestScreenManager : ScreenManager<TestScreenManager> { }

		public class MapScreen : Screen
		{
			public static readonly List<string> Log = new List<string>();
			public override void OnScreenWillShow() { Log.Add("map will show"); }
			public override void OnScreenDidHide() { Log.Add("map did hide"); }
		}

		/// <summary>Shows with an animation that takes a second.</summary>
		public class MenuScreen : Screen
		{
			/// <summary>
			/// The one-second wait keeps the menu in `Showing` long enough for the test to see it.
			/// </summary>
			public override IEnumerator ScreenShowAnim() { yield return new WaitForSeconds(1f); }
		}

		public class ShopScreen : Screen { }

		public class TestHUD : ScreenHUD
		{
			public readonly List<string> Log = new List<string>();
			public override void OnScreenChanged(Screen screen) { Log.Add(screen == null ? "none" : screen.GetType().Name); }
		}

		/// <summary>
		/// Inactive by default, so the template's own `Awake` does not run on it.
		/// </summary>
		static T Prefab<T>(bool active = false) where T : Component
		{
			var go = new GameObject(typeof(T).Name);
			go.SetActive(active);
			return go.AddComponent<T>();
		}

		/// <summary>
		/// Only reaches private instance fields declared on
		/// `ScreenManager&lt;TestScreenManager&gt;`.
		/// </summary>
		static void Set(object target, string field, object value)
		{
			typeof(ScreenManager<TestScreenManager>).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
		}

		static TestScreenManager StartManager()
		{
			MapScreen.Log.Clear();
			var go = new GameObject("Screens");
			// Inactive until the fields below are filled, so the manager's `Awake` sees the
			// injected prefabs.
			go.SetActive(false);
			var manager = go.AddComponent<TestScreenManager>();
			Set(manager, "m_ScreenPrefabs", new Screen[] { Prefab<MapScreen>(), Prefab<MenuScreen>(), Prefab<ShopScreen>() });
			Set(manager, "m_HUDPrefab", Prefab<TestHUD>(true));
			go.SetActive(true);
			Assert.True(RunUntil(() => TestScreenManager.Initialized && manager.Current != null && manager.Current.state == Screen.State.Opened));
			return manager;
		}

		[Fact]
		public void SwitchScreen_HidesTheOldShowsTheNewRefreshesTheHUDAndGoesBack()
		{
			var manager = StartManager();
			var map = manager.Current;
			Assert.IsType<MapScreen>(map);
			var switches = new List<string>();
			manager.ScreenSwitched += (from, to) => switches.Add(from.GetType().Name + ">" + to.GetType().Name);

			var menu = manager.SwitchScreen<MenuScreen>("menu context");
			Assert.Same(menu, manager.Current);
			Assert.Equal("menu context", menu.context);
			// While the menu animates, the map has already closed and its object is deactivated.
			Assert.True(RunUntil(() => menu.state == Screen.State.Showing));
			Assert.Equal(Screen.State.Closed, map.state);
			Assert.False(map.gameObject.activeSelf);
			Assert.True(RunUntil(() => menu.state == Screen.State.Idle));
			// The HUD got one notice per screen that became current: map at start, then menu.
			Assert.Equal(new[] { "MapScreen", "MenuScreen" }, ((TestHUD)manager.HUD).Log);
			Assert.True(manager.CanGoBack);

			Assert.Same(map, manager.GoBack());
			Assert.True(RunUntil(() => map.state == Screen.State.Shown));
			// Going back clears the context of the screen that is left.
			Assert.Null(menu.context);
			Assert.False(menu.gameObject.activeSelf);
			Assert.False(manager.CanGoBack);
			Assert.Equal(new[] { "MapScreen>MenuScreen", "MenuScreen>MapScreen" }, switches);
			// Map log: shown at start, hidden by the switch, shown again by `GoBack`.
			Assert.Equal(new[] { "map will show", "map did hide", "map will show" }, MapScreen.Log);
		}

		[Fact]
		public void SwitchScreen_WithAStackReplacesTheHistory()
		{
			var manager = StartManager();
			var stack = new List<KeyValuePair<Type, object>> { new KeyValuePair<Type, object>(typeof(MapScreen), "a"), new KeyValuePair<Type, object>(typeof(MenuScreen), "b") };

			// The supplied stack becomes the back history: back leads to Menu (context "b"), then
			// Map, then null once the history is empty.
			var shop = manager.SwitchScreen<ShopScreen>(stack: stack, animate: false);
			Assert.IsType<MenuScreen>(manager.GoBack(false));
			Assert.Equal("b", manager.Current.context);
			Assert.IsType<MapScreen>(manager.GoBack(false));
			Assert.Null(manager.GoBack(false));

			// Switches from Map to Shop again. The assert below shows the earlier Shop instance is
			// reused.
			manager.SwitchScreen<ShopScreen>();
			manager.ClearBackHistory();
			Assert.Same(shop, manager.Current);
			Assert.False(manager.CanGoBack);
		}

		[Fact]
		public void SwitchScreen_ToAScreenDeeperInHistory_ReturnsToItOnce()
		{
			var manager = StartManager();
			manager.SwitchScreen<MenuScreen>(animate: false);
			manager.SwitchScreen<ShopScreen>(animate: false);

			// Map is at the bottom of the history, so switching to it unwinds back to it and
			// leaves nothing to go back to.
			var map = manager.SwitchScreen<MapScreen>(animate: false);
			Assert.Same(map, manager.Current);
			Assert.False(manager.CanGoBack);
		}

		[Fact]
		public void SwitchScreen_ToTheCurrentOrAnUnknownScreenChangesNothing()
		{
			var manager = StartManager();
			var map = manager.Current;

			Assert.Null(manager.SwitchScreen<MapScreen>());
			// `TestScreen` is not among the prefabs, so the switch returns null like the no-op
			// switch above.
			Assert.Null(manager.SwitchScreen(typeof(TestScreen)));
			Assert.Same(map, manager.Current);
			Assert.False(manager.CanGoBack);
			// Runs a few frames to show that no delayed transition disturbs the map.
			EngineLoop.RunFrames(3);
			Assert.Equal(Screen.State.Shown, map.state);
		}

		public class TestScreen : Screen { }
	}
}
