/*
 * Tests the global window manager by opening window subclasses and driving frames until their
 * states change. The subclasses add coroutine hooks: a closing animation of a few frames, a few
 * frames of preparation before opening, and a fade. A prefab subclass is loaded through a path
 * attribute. `Manager` fetches the singleton and checks that it is initialized, and `PressBack`
 * presses "Cancel" and runs one frame so the input is read. The tests cover context and result
 * callbacks, the back key, filtered closing, prefab creation with a close button, sorting order
 * with `showOver`, closing a window that is still opening, fading while time is paused, and
 * rejecting non-window types.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AM;
using AM.Utils;
using AM.WindowSystem;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	public class WindowTests : EngineTest
	{
		/// <summary>Reads its context in Start and closes with an answer after a closing animation of a few frames.</summary>
		public class PromptWindow : Window
		{
			public object ContextSeenInStart;
			/// <summary>
			/// Reading the context in `Start` shows it was set before the window's first frame.
			/// </summary>
			protected override void Start() { ContextSeenInStart = context; }
			public void Answer(object value) { CloseWindow(value); }
			/// <summary>
			/// Three frames of closing keep the result callback from firing on the frame right
			/// after `Answer`.
			/// </summary>
			public override IEnumerator WindowClosingAnim() { for (int i = 0; i < 3; i++) yield return null; }
		}

		public class PlainWindow : Window { }

		/// <summary>Prepares for a few frames before it opens.</summary>
		public class SlowWindow : Window
		{
			/// <summary>
			/// Five frames of preparation keep the window in `Initializing` two frames after it
			/// opens.
			/// </summary>
			public override IEnumerator WindowBeforeOpen() { for (int i = 0; i < 5; i++) yield return null; }
		}

		/// <summary>
		/// The test registers its prefab under the Resources-relative form of this path,
		/// "Windows/PrefabWindow".
		/// </summary>
		[StaticPrefab("Assets/_Bundles/UI/Resources/Windows/PrefabWindow.prefab")]
		public class PrefabWindow : Window
		{
			public string Label;
			public void SetCloseButton(Button button) { CloseButtons = new[] { button }; }
		}

		/// <summary>A game window that fades in and out.</summary>
		public class FadingWindow : LandaBexWindow
		{
			/// <summary>
			/// Adds the `CanvasGroup` that serves as the fade target.
			/// </summary>
			void Awake() { FadeAnimationObjects = new[] { gameObject.AddComponent<CanvasGroup>() }; }
		}

		static WindowManager Manager()
		{
			var manager = WindowManager.Instance;
			Assert.True(WindowManager.Initialized);
			return manager;
		}

		static void PressBack()
		{
			Input.PressButton("Cancel");
			EngineLoop.Frame();
		}

		[Fact]
		public void OpenedWindow_SeesItsContext_AndItsCloseValueReachesTheResultCallbackOnceClosed()
		{
			var manager = Manager();
			Window resultWindow = null;
			object result = null;

			var window = manager.OpenWindow<PromptWindow>("which level?", (w, r) => { resultWindow = w; result = r; });
			// The state is `Opening` as soon as `OpenWindow` returns.
			Assert.Equal(Window.State.Opening, window.state);
			Assert.True(RunUntil(() => window.state == Window.State.Opened));
			Assert.Equal("which level?", window.ContextSeenInStart);

			window.Answer(42);
			Assert.Equal(Window.State.Closing, window.state);
			// One frame into the closing animation, the callback has not run and the window is
			// still listed as open.
			EngineLoop.Frame();
			Assert.Null(resultWindow);
			Assert.Same(window, manager.GetOpenWindow<PromptWindow>());

			// The cast to object compares references directly, without Unity's destroyed-object
			// equality.
			Assert.True(RunUntil(() => (object)resultWindow != null));
			Assert.Same(window, resultWindow);
			Assert.Equal(42, result);
			Assert.Equal(Window.State.Closed, window.state);
			Assert.Null(manager.GetTopWindow());
			EngineLoop.Frame();
			// One frame after closing, the window is destroyed, so Unity's bool conversion is
			// false.
			Assert.False(window);
		}

		[Fact]
		public void BackKey_ClosesTheTopWindowOnly()
		{
			var manager = Manager();
			var lower = manager.OpenWindow<PlainWindow>();
			var upper = manager.OpenWindow<PromptWindow>();
			// Also waits for the input manager, since the back key goes through it.
			Assert.True(RunUntil(() => upper.state == Window.State.Opened && lower.state == Window.State.Opened && InputManager.Initialized));

			PressBack();
			Assert.True(RunUntil(() => upper.state == Window.State.Closed));
			Assert.Equal(Window.State.Opened, lower.state);
			Assert.Same(lower, manager.GetTopWindow());

			PressBack();
			// `PlainWindow` has no closing animation, so it is `Closed` right after the single
			// frame of `PressBack`.
			Assert.Equal(Window.State.Closed, lower.state);
			Assert.Null(manager.GetTopWindow());
		}

		[Fact]
		public void CloseAllWindows_ClosesOnlyTheWindowsTheFilterAccepts()
		{
			var manager = Manager();
			var closed = new List<Window>();
			manager.WindowClosed += closed.Add;
			var first = manager.OpenWindow<PlainWindow>("close");
			var kept = manager.OpenWindow<PlainWindow>("keep");
			var last = manager.OpenWindow<PromptWindow>("close");
			Assert.True(RunUntil(() => manager.GetWindows().All(w => w.state == Window.State.Opened)));

			// Closes only the windows whose context is "close": the first plain window and the
			// prompt.
			manager.CloseAllWindows(true, w => (string)w.context == "close");
			Assert.True(RunUntil(() => closed.Count == 2));

			Assert.Contains(first, closed);
			Assert.Contains(last, closed);
			Assert.Equal(Window.State.Opened, kept.state);
			Assert.Equal(new Window[] { kept }, manager.GetWindows(true));
		}

		[Fact]
		public void WindowWithAPrefab_IsMadeFromIt_AndItsCloseButtonClosesIt()
		{
			var prefabObject = new GameObject("PrefabWindow");
			var prefab = prefabObject.AddComponent<PrefabWindow>();
			prefab.Label = "from the prefab";
			var buttonObject = new GameObject("Close");
			buttonObject.transform.SetParent(prefabObject.transform, false);
			prefab.SetCloseButton(buttonObject.AddComponent<Button>());
			Resources.Add("Windows/PrefabWindow", prefabObject);
			var manager = Manager();

			var window = manager.OpenWindow<PrefabWindow>();
			// The window is a new instance made from the prefab and keeps its field values,
			// parented under the manager.
			Assert.NotSame(prefab, window);
			Assert.Equal("from the prefab", window.Label);
			Assert.Same(manager.transform, window.transform.parent);
			Assert.True(RunUntil(() => window.state == Window.State.Opened));

			window.GetComponentInChildren<Button>().onClick.Invoke();
			Assert.True(RunUntil(() => window.state == Window.State.Closed));
		}

		[Fact]
		public void WindowShownOver_StaysAboveWindowsOpenedLater_InSortingOrder()
		{
			var manager = Manager();
			int updates = 0;
			manager.SortingOrderUpdated += () => updates++;

			var bottom = manager.OpenWindow<PlainWindow>();
			var over = manager.OpenWindow<PromptWindow>(showOver: true);
			var later = manager.OpenWindow<SlowWindow>();

			// One sorting update per opened window: three.
			Assert.Equal(3, updates);
			Assert.Same(over, manager.GetTopWindow());
			// Listed from the top: the `showOver` window stays above the one opened after it.
			Assert.Equal(new Window[] { over, later, bottom }, manager.GetWindows());
			int Order(Window w) { return w.GetComponent<Canvas>().sortingOrder; }
			Assert.True(Order(bottom) < Order(later) && Order(later) < Order(over));

			Assert.True(RunUntil(() => over.state == Window.State.Opened));
			over.CloseWindow();
			Assert.True(RunUntil(() => over.state == Window.State.Closed));
			Assert.Same(later, manager.GetTopWindow());
			// Closing adds one more sorting update.
			Assert.Equal(4, updates);
		}

		[Fact]
		public void ClosingAWindowThatIsStillOpening_IsIgnored()
		{
			var manager = Manager();
			var window = manager.OpenWindow<SlowWindow>();
			EngineLoop.RunFrames(2);
			Assert.Equal(Window.State.Initializing, window.state);

			// Both close calls come while the window is `Initializing`, and both are ignored.
			manager.CloseWindow(window);
			manager.CloseAllWindows();
			Assert.True(RunUntil(() => window.state == Window.State.Opened));
			EngineLoop.RunFrames(3);
			Assert.Equal(Window.State.Opened, window.state);
			Assert.Same(window, manager.GetTopWindow());
		}

		/// <summary>The game paused (time scale 0), as the save-conflict window pauses it: a window over it still opens and closes.</summary>
		[Fact]
		public void FadingWindow_OpensAndCloses_WhileTheGameIsPaused()
		{
			var manager = Manager();
			// With time scale 0, the fade has to advance without scaled time for the window to
			// open and close.
			Time.timeScale = 0f;

			var window = manager.OpenWindow<FadingWindow>();
			Assert.True(RunUntil(() => window.state == Window.State.Opened));
			manager.CloseWindow(window);
			Assert.True(RunUntil(() => window.state == Window.State.Closed));
		}

		[Fact]
		public void OpeningATypeThatIsNoWindow_Throws_AndOpensNothing()
		{
			var manager = Manager();
			Assert.Throws<ArgumentException>(() => manager.OpenWindow(typeof(Button)));
			// The base `Window` type itself is rejected just like a non-window component.
			Assert.Throws<ArgumentException>(() => manager.OpenWindow(typeof(Window)));
			Assert.Null(manager.GetTopWindow());
		}
	}
}
