/*
 * Tests WindowQueueManager on the map. Queued popups open one at a time, highest customPriority
 * first, each after the previous one closes, and only while the map screen is shown with no window
 * on top except one marked ignoredByQueue. The nested popup types derive from LandaBexWindow,
 * while PlainWindow is a bare Window that the queue refuses. Opened records windows in opening
 * order through WindowOpening, and each test checks that list's count and states. Two restart
 * tests check that a forced restart completes pending observables and a soft one keeps the old
 * queue from opening its entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AM.WindowSystem;
using UniRx;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>The pop-up queue (WindowQueueManager) on the map: by priority, one at a time, only while the map is idle.</summary>
	public class MetaFeaturesQueueTests : MetaFeaturesTest
	{
		/// <summary>
		/// Empty subclasses, one per popup type, so a test can queue distinct types and tell which
		/// one opened.
		/// </summary>
		public class RewardPopup : LandaBexWindow { }
		public class OfferPopup : LandaBexWindow { }
		public class NewsPopup : LandaBexWindow { }
		public class ShopPopup : LandaBexWindow { }
		public class PlainWindow : Window { }

		/// <summary>
		/// Records only completion; values and errors are ignored.
		/// </summary>
		class Ends<T> : IObserver<T>
		{
			public bool Completed;
			public void OnNext(T value) { }
			public void OnError(Exception error) { }
			public void OnCompleted() { Completed = true; }
		}

		static List<Window> Opened()
		{
			var opened = new List<Window>();
			// The handler is never detached, and windows opened before this call are not in the
			// list.
			WindowManager.Instance.WindowOpening += opened.Add;
			return opened;
		}

		static void Close(Window window, object value = null)
		{
			WindowManager.Instance.CloseWindow(window, value);
			Assert.True(RunUntil(() => window.state == Window.State.Closed));
		}

		static WindowQueueManager Queue()
		{
			var queue = WindowQueueManager.EarlyInstance;
			Assert.True(RunUntil(() => WindowQueueManager.Initialized));
			return queue;
		}

		[Fact]
		public void QueuedPopups_OpenOnReachingTheMap_ByPriorityOneAfterAnother_AndTheObservableOneReportsItsResult()
		{
			var queue = Queue();
			var results = new List<WindowQueueManager.WindowReturnState>();
			// Priorities 100, 300 and 200 are added out of order before the map is reached. The
			// opens below must come in the order 300, 200, 100.
			queue.Add<NewsPopup>(customPriority: 100);
			queue.Add<RewardPopup>(customPriority: 300);
			queue.AddAsObservable<OfferPopup>("offer", customPriority: 200).Subscribe(results.Add);
			_ = WindowManager.EarlyInstance;
			Assert.True(RunUntil(() => Meta.Initialized && WindowManager.Initialized));
			var opened = Opened();

			// The loader's end of loading starts the queue.
			StartOnMap();
			Assert.True(RunUntil(() => opened.Count == 1 && opened[0].state == Window.State.Opened));
			Assert.IsType<RewardPopup>(opened[0]);
			// While RewardPopup is open it still counts as queued. Once the last popup has closed,
			// NewsPopup no longer does.
			Assert.True(queue.IsQueueContains<RewardPopup>());
			Close(opened[0]);

			Assert.True(RunUntil(() => opened.Count == 2 && opened[1].state == Window.State.Opened));
			Assert.IsType<OfferPopup>(opened[1]);
			Assert.Equal("offer", opened[1].context);
			// The close value 7 reaches the observable, whose result reports State Closed and
			// ReturnValue 7.
			Close(opened[1], 7);
			Assert.True(RunUntil(() => results.Count == 1));
			Assert.Equal(Window.State.Closed, results[0].State);
			Assert.Equal(7, results[0].ReturnValue);

			Assert.True(RunUntil(() => opened.Count == 3 && opened[2].state == Window.State.Opened));
			Assert.IsType<NewsPopup>(opened[2]);
			Close(opened[2]);
			Assert.True(RunUntil(() => !queue.IsQueueActive));
			Assert.False(queue.IsQueueContains<NewsPopup>());
		}
	

		[Fact]
		public void PopupDestroyedWhileOpen_ReportsTerminated_AndTheQueueGoesOn()
		{
			StartOnMap();
			var queue = Queue();
			var opened = Opened();
			var results = new List<WindowQueueManager.WindowReturnState>();
			queue.AddAsObservable<OfferPopup>(customPriority: 200).Subscribe(results.Add);
			queue.Add<NewsPopup>(customPriority: 100);
			// The map is already shown here, so activation is requested explicitly.
			queue.RequestActivation();
			Assert.True(RunUntil(() => opened.Count == 1 && opened[0].state == Window.State.Opened));

			// Destroying the open popup's object instead of closing it reports Terminated to its
			// observable exactly once, and the next popup still opens.
			UnityEngine.Object.Destroy(opened[0].gameObject);
			Assert.True(RunUntil(() => results.Count == 1));
			Assert.Equal(Window.State.Terminated, results[0].State);
			Assert.True(RunUntil(() => opened.Count == 2 && opened[1].state == Window.State.Opened, 300));
			Assert.IsType<NewsPopup>(opened[1]);
			Assert.Single(results);
			Close(opened[1]);
			Assert.True(RunUntil(() => !queue.IsQueueActive));
		}

		[Fact]
		public void Queue_WaitsWhileAnotherWindowIsOnTopOrTheMapIsNotShown_ButNotForAWindowTheQueueIgnores()
		{
			StartOnMap();
			var queue = Queue();
			var opened = Opened();
			// A window opened outside the queue sits on top; it is cleared from the list, and
			// three seconds pass with the queued popup held back.
			var shop = Open<ShopPopup>();
			opened.Clear();
			queue.Add<RewardPopup>();
			queue.RequestActivation();
			RunSeconds(3);
			Assert.Empty(opened);

			// A window the queue ignores lets it go on; the popup opens over it.
			shop.ignoredByQueue = true;
			Assert.True(RunUntil(() => opened.Count == 1 && opened[0].state == Window.State.Opened, 300));
			Close(opened[0]);
			Assert.True(RunUntil(() => !queue.IsQueueActive));
			Close(shop);

			// Away from the map (the menu screen) nothing opens until the map is back.
			var screens = CanvasScreenManager.Instance;
			// While the menu screen is shown, the queued NewsPopup stays closed; switching back to
			// the map lets it open.
			screens.SwitchScreen<CanvasScreenMenu>();
			queue.Add<NewsPopup>();
			queue.RequestActivation();
			RunSeconds(3);
			Assert.Single(opened);
			screens.SwitchScreen<CanvasScreenMap>();
			Assert.True(RunUntil(() => opened.Count == 2 && opened[1].state == Window.State.Opened, 300));
			Assert.IsType<NewsPopup>(opened[1]);
			Close(opened[1]);
		}

		[Fact]
		public void SameTypeIsQueuedOnce_EqualPrioritiesOpenInTheOrderAdded_AndATypeThatIsNoGameWindowIsRefused()
		{
			StartOnMap();
			var queue = Queue();
			var opened = Opened();
			queue.Add<RewardPopup>("first");
			queue.Add(typeof(OfferPopup), "second");
			// A second RewardPopup is dropped while the first (context "first") is kept. Add by
			// Type works like the generic form, and a type that is no LandaBexWindow throws
			// InvalidOperationException.
			queue.Add<RewardPopup>("again");
			Assert.Throws<InvalidOperationException>(() => queue.Add(typeof(PlainWindow)));

			queue.RequestActivation();
			Assert.True(RunUntil(() => opened.Count == 1 && opened[0].state == Window.State.Opened));
			Assert.Equal("first", opened[0].context);
			Close(opened[0]);
			Assert.True(RunUntil(() => opened.Count == 2 && opened[1].state == Window.State.Opened, 300));
			Assert.Equal("second", opened[1].context);
			Close(opened[1]);
			Assert.True(RunUntil(() => !queue.IsQueueActive));
			// Sixty frames after the queue went inactive there are still only two opens, so the
			// dropped duplicate never appears.
			EngineLoop.RunFrames(60);
			Assert.Equal(2, opened.Count);
		}

		[Fact]
		public void PopupsAddedWithTheSameCustomPriority_AreBothQueued_AndOpenInTheOrderAdded()
		{
			StartOnMap();
			var queue = Queue();
			var opened = Opened();
			queue.Add<RewardPopup>("first", customPriority: 200);
			// With equal priorities both popups are kept, and they open in the order they were
			// added.
			queue.Add(typeof(OfferPopup), "second", customPriority: 200);
			Assert.True(queue.IsQueueContains<OfferPopup>());

			queue.RequestActivation();
			Assert.True(RunUntil(() => opened.Count == 1 && opened[0].state == Window.State.Opened));
			Assert.Equal("first", opened[0].context);
			Close(opened[0]);
			Assert.True(RunUntil(() => opened.Count == 2 && opened[1].state == Window.State.Opened, 300));
			Assert.Equal("second", opened[1].context);
		}

		[Fact]
		public void OpenWhenPossible_WaitsForTheQueueToEmpty_ThenOpensOutsideIt()
		{
			StartOnMap();
			var queue = Queue();
			var opened = Opened();
			queue.Add<RewardPopup>();
			queue.RequestActivation();
			Assert.True(RunUntil(() => opened.Count == 1 && opened[0].state == Window.State.Opened));

			// OpenWhenPossible does not enter the queue, as IsQueueContains stays false. It waits
			// while a queued popup is open, then opens with its context once the queue has
			// emptied.
			queue.OpenWhenPossible<ShopPopup>("shop");
			RunSeconds(3);
			Assert.Single(opened);
			Assert.False(queue.IsQueueContains<ShopPopup>());

			Close(opened[0]);
			Assert.True(RunUntil(() => opened.Count == 2 && opened[1].state == Window.State.Opened, 300));
			Assert.IsType<ShopPopup>(opened[1]);
			Assert.Equal("shop", opened[1].context);
		}

		[Fact]
		public void ForcedRestart_DropsTheQueueAndEndsItsObservables_AndTheNewQueueWorks()
		{
			StartOnMap();
			var queue = Queue();
			var ends = new Ends<WindowQueueManager.WindowReturnState>();
			queue.AddAsObservable<OfferPopup>().Subscribe(ends);
			var screens = CanvasScreenManager.Instance;
			// On the menu screen the observable's popup stays queued and unopened.
			screens.SwitchScreen<CanvasScreenMenu>();
			queue.RequestActivation();
			EngineLoop.RunFrames(5);

			// A forced restart completes the pending observable without a result, and the next
			// Queue call returns a new instance that holds nothing from the old one.
			AM.App.Restart("test", AM.RestartMode.Force);
			Assert.True(RunUntil(() => AM.App.RestartMode == AM.RestartMode.None));
			Assert.True(ends.Completed);

			StartOnMap();
			var opened = Opened();
			var next = Queue();
			Assert.NotSame(queue, next);
			Assert.False(next.IsQueueContains<OfferPopup>());
			next.Add<NewsPopup>();
			next.RequestActivation();
			Assert.True(RunUntil(() => opened.Count == 1 && opened[0].state == Window.State.Opened, 300));
			Assert.IsType<NewsPopup>(opened[0]);
		}
	

		[Fact]
		public void SoftRestart_MakesANewQueue_WhoseTypeIsNotOpenedTwiceByTheOldOne()
		{
			StartOnMap();
			var queue = Queue();
			// On the menu screen, "before" stays queued when the soft restart happens.
			CanvasScreenManager.Instance.SwitchScreen<CanvasScreenMenu>();
			queue.Add<RewardPopup>("before");
			queue.RequestActivation();
			EngineLoop.RunFrames(5);

			// After a soft restart the new queue gets its own RewardPopup "after". Only that one
			// opens, and three more seconds show the old "before" never follows.
			AM.App.Restart("test", AM.RestartMode.Soft);
			Assert.True(RunUntil(() => AM.App.RestartMode == AM.RestartMode.None));
			var next = Queue();
			next.Add<RewardPopup>("after");
			_ = WindowManager.EarlyInstance;
			Assert.True(RunUntil(() => WindowManager.Initialized));
			var opened = Opened();
			StartOnMap();

			Assert.True(RunUntil(() => opened.Count == 1 && opened[0].state == Window.State.Opened, 300), string.Join(",", opened.Select(w => w.context + " " + w.state)) + Log());
			Assert.Equal("after", opened[0].context);
			RunSeconds(3);
			Assert.Single(opened);
			Close(opened[0]);
		}
	}
}
