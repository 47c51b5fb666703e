using System;
using System.Linq;
using AM.WindowSystem;
using MetaModel;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>The time-limited cake event: activated with its cut scene, stages filled by won levels, rewards claimed, its end and its return.</summary>
	public class MetaFeaturesEventsTests : MetaFeaturesTest
	{
		/// <summary>The event's manager and the queues it plays through, there before the map loads (as the start holds them).</summary>
		static MetaTLECake StartCake()
		{
			LevelPrefabs();
			_ = WindowQueueManager.EarlyInstance;
			_ = CutSceneQueueManager.EarlyInstance;
			_ = MetaTLEManager.EarlyInstance;
			StartOnMap();
			Assert.True(RunUntil(() => MetaTLEManager.Initialized && WindowQueueManager.Initialized && CutSceneQueueManager.Initialized), Log());
			return Find<MetaTLECake>("Cake");
		}

		/// <summary>The next main-path level, played from its window and won; back on the map.</summary>
		static void WinNextLevel()
		{
			var explore = OpenLevel(MetaLevelPath.MainPath.CurrLevel);
			InGameplay().Win(10);
			var summary = WindowManager.Instance.GetOpenWindow<MetaWindow_Match3Summary>();
			Assert.True(RunUntil(() => summary.state == Window.State.Opened));
			summary.GetComponentInChildren<Button>().onClick.Invoke();
			StartOnMap();
		}

		[Fact]
		public void CakeEvent_StartsWithItsCutScene_WonLevelsFillItsStages_AndTheLastRewardEndsIt()
		{
			var cake = StartCake();
			var coins = MetaControllers.Instance.Coins;
			// Never active before: it waits for its start cut scene, which plays on the idle map.
			Assert.True(RunUntil(() => cake.Active, 300), cake.CurrentStatus + Log());
			Assert.Equal(MetaTLE.Status.OnUpToDate, cake.CurrentStatus);
			Assert.True(cake.EverActivated);

			WinNextLevel();
			Assert.Equal(1, cake.Progress);
			Assert.Equal(0, cake.IsRewardPending);
			int before = coins.Count();
			cake.ClaimRewards();
			Assert.Null(cake.IsRewardPending);
			Assert.Equal(before + 100, coins.Count());

			WinNextLevel();
			Assert.Null(cake.IsRewardPending);
			WinNextLevel();
			Assert.Equal(1, cake.IsRewardPending);
			before = coins.Count();
			cake.ClaimRewards();
			Assert.Equal(before + 1000, coins.Count());
			Assert.False(cake.Active);
			Assert.Equal(MetaTLE.Status.OffWaitingTimeOffset, cake.CurrentStatus);
			Assert.Equal(0, cake.Progress);
		}

		[Fact]
		public void CakeEvent_ComesBackAfterItsRest_WithItsWindowFromTheQueue()
		{
			var cake = StartCake();
			Assert.True(RunUntil(() => cake.Active, 300));
			var opened = new System.Collections.Generic.List<Window>();
			WindowManager.Instance.WindowOpening += opened.Add;

			// The event runs out: its progress is lost and it rests (one to two hours).
			cake.Deactivate();
			Assert.False(cake.CanBeActivated());
			MetaTimeManager.Instance.cheatOffset = TimeSpan.FromMinutes(50);
			EngineLoop.RunFrames(10);
			Assert.False(cake.Active);
			MetaTimeManager.Instance.cheatOffset = TimeSpan.FromHours(2) + TimeSpan.FromMinutes(1);
			Assert.True(RunUntil(() => cake.Active, 10), cake.CurrentStatus.ToString());

			// Back again, it shows its window through the pop-up queue (when the game comes back to the front); seen, it
			// is up to date.
			Assert.Equal(MetaTLE.Status.ShowBeginningWindow, cake.CurrentStatus);
			EngineLoop.SendApplicationMessage("OnApplicationPause", false);
			Assert.True(RunUntil(() => opened.OfType<MetaWindow_TLECake>().Any(w => w.state == Window.State.Opened), 300));
			var window = opened.OfType<MetaWindow_TLECake>().Single();
			WindowManager.Instance.CloseWindow(window);
			Assert.True(RunUntil(() => window.state == Window.State.Closed));
			Assert.True(RunUntil(() => cake.CurrentStatus == MetaTLE.Status.OnUpToDate, 10), cake.CurrentStatus.ToString());
		}

		[Fact]
		public void CakeEvent_AlreadyActive_IsShownByAHudViewMadeAfterwards()
		{
			var cake = StartCake();
			Assert.True(RunUntil(() => cake.Active, 300));

			var hud = new GameObject("TLE HUD").AddComponent<MetaTLEHudView>();
			Assert.Same(cake, hud.GetObject());
		}

		[Fact]
		public void CakeEvent_RunsOutAfterItsDuration_AndLosesItsProgress()
		{
			var cake = StartCake();
			Assert.True(RunUntil(() => cake.Active, 300));
			WinNextLevel();
			Assert.Equal(1, cake.Progress);

			MetaTimeManager.Instance.cheatOffset = TimeSpan.FromDays(30) + TimeSpan.FromMinutes(1);
			Assert.True(RunUntil(() => !cake.Active, 10));
			Assert.Equal(0, cake.Progress);
			Assert.Null(cake.IsRewardPending);
			Assert.Equal(MetaTLE.Status.OffWaitingTimeOffset, cake.CurrentStatus);
		}
	

		/// <summary>A level won as the board reports it (the level's own Win, here without its scene).</summary>
		static void Won(MetaMatch3Level level)
		{
			level.Win(new Match3LevelContext { metaLevel = level, enteredFree = true }, true);
		}

		[Fact]
		public void WinterEvent_PaysTicketsForLevels_TicketsPayItsLevels_ItsStagePrizeAndItsEnd()
		{
			var cake = StartCake();
			var winter = Find<MetaTLEWinterEvent>("WinterEvent");
			Assert.True(RunUntil(() => cake.Active, 300));
			var tickets = MetaControllers.Instance.Tickets;
			var coins = MetaControllers.Instance.Coins;

			// Unlocked by the last main level, it waits while another event runs, then starts with its cut scene.
			foreach (var level in MetaLevelPath.MainPath.Levels) Won(level);
			Assert.False(winter.Active);
			cake.Deactivate();
			Assert.True(RunUntil(() => winter.Active && winter.CurrentStatus == MetaTLE.Status.OnUpToDate, 300), winter.CurrentStatus + Log());

			// Main-path levels pay tickets by their difficulty.
			var main = MetaLevelPath.MainPath.Levels;
			Won(main.First(l => l.Difficulty == MetaMatch3LevelDifficulty.Normal));
			Assert.Equal(2, tickets.Count());
			Won(main.First(l => l.Difficulty == MetaMatch3LevelDifficulty.Hard));
			Assert.Equal(5, tickets.Count());

			// The event's levels cost a ticket and pay their reward; two fill its stage.
			var eventLevel = Find<MetaMatch3Level>("WinterLevel1");
			for (int i = 1; i <= 2; i++)
			{
				int before = coins.Count();
				OpenLevel(eventLevel);
				var screen = InGameplay();
				Assert.Equal(5 - i, tickets.Count());
				screen.Win(10);
				Assert.Equal(before + 100, coins.Count());
				Assert.Equal(i, winter.Progress);
				var summary = WindowManager.Instance.GetOpenWindow<MetaWindow_Match3Summary>();
				Assert.True(RunUntil(() => summary.state == Window.State.Opened));
				summary.GetComponentInChildren<Button>().onClick.Invoke();
				StartOnMap();
			}
			Assert.Equal(0, winter.IsRewardPending);
			int beforePrize = coins.Count();
			winter.ClaimRewards();
			Assert.Equal(beforePrize + 1000, coins.Count());

			// Its end: the path's prize, the spare tickets changed for their product, none kept.
			var pathPrize = Find<MetaProduct>("PathPrize");
			beforePrize = coins.Count();
			winter.Deactivate();
			Assert.False(winter.Active);
			Assert.True(pathPrize.EverPurchased);
			Assert.Equal(beforePrize + 100, coins.Count());
			Assert.Equal(0, tickets.Count());
		}
	}
}
