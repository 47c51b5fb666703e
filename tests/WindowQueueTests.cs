using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AM.WindowSystem;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The window-system side of the pop-up queue. 014's WindowQueueManager can't be built yet (it
	/// needs UniRx, SceneLoader, ActionManager, CanvasScreenManager and LandaBexWindow), so PopQueue
	/// makes the calls its WindowsPopCoroutine makes, in the same order.
	/// </summary>
	public class WindowQueueTests : EngineTest
	{
		public class DailyRewardWindow : Window { }
		public class OfferWindow : Window { }
		public class NewsWindow : Window
		{
			public void LetTheQueueGoOn() { ignoredByQueue = true; }
		}
		public class ShopWindow : Window { }

		public class Host : MonoBehaviour { }

		/// <summary>WindowQueueManager.WindowsPopCoroutine: the highest priority first, the next once the window has closed and no window the queue waits for is on top.</summary>
		static IEnumerator PopQueue(SortedList<int, Type> queue, List<Window> opened, List<string> results)
		{
			while (queue.Count > 0)
			{
				var type = queue.Last().Value;
				var manager = WindowManager.Instance;
				var window = manager.OpenWindow(type, null,
					onClose: (w, o) => results.Add(w.GetType().Name + " " + Window.State.Closed),
					onTerminate: w => results.Add(w.GetType().Name + " " + Window.State.Terminated),
					animate: true);
				opened.Add(window);

				while (window.state != Window.State.Closed && window.ignoredByQueue == false
					|| (manager.GetTopWindow() != null && manager.GetTopWindow().ignoredByQueue == false))
				{
					yield return null;
				}

				queue.RemoveAt(queue.IndexOfValue(type));
			}
		}

		[Fact]
		public void QueuedWindows_OpenByPriority_EachAfterThePreviousHasClosedAndNothingElseIsOnTop()
		{
			var manager = WindowManager.Instance;
			var queue = new SortedList<int, Type> { { 100, typeof(NewsWindow) }, { 300, typeof(DailyRewardWindow) }, { 200, typeof(OfferWindow) } };
			var opened = new List<Window>();
			var results = new List<string>();
			new GameObject("Queue").AddComponent<Host>().StartCoroutine(PopQueue(queue, opened, results));

			Assert.True(RunUntil(() => opened.Count == 1 && opened[0].state == Window.State.Opened));
			Assert.IsType<DailyRewardWindow>(opened[0]);

			// The player opens the shop from the reward window, then closes the reward window.
			var shop = manager.OpenWindow<ShopWindow>();
			Assert.True(RunUntil(() => shop.state == Window.State.Opened));
			opened[0].CloseWindow();
			EngineLoop.RunFrames(5);
			Assert.Single(opened);

			shop.CloseWindow();
			Assert.True(RunUntil(() => opened.Count == 2 && opened[1].state == Window.State.Opened));
			Assert.IsType<OfferWindow>(opened[1]);

			opened[1].CloseWindow();
			Assert.True(RunUntil(() => opened.Count == 3 && opened[2].state == Window.State.Opened));
			((NewsWindow)opened[2]).LetTheQueueGoOn();
			Assert.True(RunUntil(() => queue.Count == 0));

			Assert.Equal(Window.State.Opened, opened[2].state);
			Assert.Equal(new[] { "DailyRewardWindow Closed", "OfferWindow Closed" }, results);
		}

		[Fact]
		public void WindowDestroyedWhileOpen_EndsTerminated_ThroughOnTerminateNotOnClose()
		{
			var manager = WindowManager.Instance;
			var results = new List<string>();
			var leftStack = new List<Window>();
			manager.WindowClosed += leftStack.Add;
			var window = manager.OpenWindow(typeof(OfferWindow), "offer",
				onClose: (w, o) => results.Add("closed"),
				onTerminate: w => results.Add("terminated"));
			Assert.True(RunUntil(() => window.state == Window.State.Opened));

			UnityEngine.Object.Destroy(window.gameObject);
			Assert.True(RunUntil(() => results.Count > 0));
			EngineLoop.RunFrames(2);

			Assert.Equal(new[] { "terminated" }, results);
			Assert.Equal(Window.State.Terminated, window.state);
			Assert.Equal(new[] { window }, leftStack);
			Assert.Null(manager.GetTopWindow());
		}
	}
}
