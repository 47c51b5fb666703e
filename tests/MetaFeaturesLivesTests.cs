/*
 * Tests the lives resource, a RenewableResourceController taken from MetaControllers, both through
 * the map's UI and through direct calls. Window prefabs are built in code, with private fields
 * wired by reflection through SetField; buttons are then pressed with onClick.Invoke while the
 * test waits on window states. Refill timing is tested by setting MetaTimeManager's cheatOffset
 * instead of waiting, then running a couple of seconds so the controller sees the shifted time.
 * Dispose prunes the ad SDK's static handlers whose hub has been destroyed.
 */
using System;
using System.Linq;
using AM.MetaSystem;
using AM.WindowSystem;
using LandaBex;
using MetaModel;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>Lives: buying the refill, the ad's extra life, the refill timer, unlimited lives; and playing a level from the map.</summary>
	public class MetaFeaturesLivesTests : MetaFeaturesTest
	{
		/// <summary>MetaWindow_NoMoreLives as its prefab holds it: the refill product's purchase view, and the extra life ad's view.</summary>
		static void NoMoreLivesPrefab(MetaProduct refill)
		{
			var prefab = WindowPrefab<MetaWindow_NoMoreLives>();
			var window = prefab.AddComponent<MetaWindow_NoMoreLives>();
			var product = new GameObject("Product");
			product.transform.SetParent(prefab.transform, false);
			// Points the Product child at the refill product; the test later checks that the
			// purchase view's GetObject returns this refill.
			SetField(product.AddComponent<MetaObjectProvider>(), "m_initialObject", refill);
			var view = product.AddComponent<MetaProductPurchaseView>();
			// The test presses the first Button found in the window and expects a refill, so this
			// button must come before the ad button added next.
			SetField(view, "m_purchaseButton", product.AddComponent<Button>());
			SetField(window, "m_productView", view);
			ViewButton<MetaExtraLiveAdView>("m_adButton", Find<MetaExtraLiveAd>("ExtraLiveAd"), prefab.transform);
		}

		public override void Dispose()
		{
			// The base teardown runs first, so the hubs of this test's world are already destroyed
			// when the scan below looks for them.
			base.Dispose();
			// The SDK and its hub's handlers outlive this test's world (the hub lives as long as the app): a fresh SDK.
			AppicPlay.APSDK.Reset();
			// Scans every static non-public delegate field of APSDK. A handler is removed when its
			// target is an AppicHub that Unity reports destroyed (the overloaded bool test is
			// false), and the pruned chain is written back.
			foreach (var e in typeof(AppicPlay.APSDK).GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)
				.Where(f => typeof(Delegate).IsAssignableFrom(f.FieldType)))
			{
				var handlers = (Delegate)e.GetValue(null);
				// A null field gives an empty list and is written back as null. Removing the last
				// handler also leaves the field null, because Delegate.Remove returns null then.
				foreach (var handler in handlers?.GetInvocationList() ?? new Delegate[0])
					if (handler.Target is AppicHub hub && !hub) handlers = Delegate.Remove(handlers, handler);
				e.SetValue(null, handlers);
			}
		}

		/// <summary>The ad SDK's hub as the start scene holds it.</summary>
		static void AdsHub()
		{
			var config = ScriptableObject.CreateInstance<AppicConfig>();
			config.appInfo = "test";
			var go = new GameObject("AppicHub");
			// Unity runs no activation callbacks on an inactive object, so appicConfig is set
			// before the hub starts. Reactivating the object then starts the hub already
			// configured.
			go.SetActive(false);
			SetField(go.AddComponent<AppicHub>(), "appicConfig", config);
			go.SetActive(true);
		}

		static RenewableResourceController Lives()
		{
			// Waits for MetaControllers first, so every test reads lives from the initialized
			// shared controller.
			Assert.True(RunUntil(() => MetaControllers.Initialized));
			return MetaControllers.Instance.Lives;
		}

		static void TakeAllLives(RenewableResourceController lives)
		{
			while (lives.Count() > 0) Assert.True(lives.Take(1));
			Assert.False(lives.Take(1));
		}

		static void Offset(TimeSpan offset)
		{
			// Sets cheatOffset outright instead of adding to it, so each offset below is measured
			// from the real clock.
			MetaTimeManager.Instance.cheatOffset = offset;
		}

		[Fact]
		public void LivesRefill_ByBuyingTheRefill_ByWatchingAnAd_AndByWaiting()
		{
			StartOnMap();
			var lives = Lives();
			var refill = Find<MetaProduct>("LivesRefill");
			NoMoreLivesPrefab(refill);
			AdsHub();
			_ = MetaRewardedAdsController.EarlyInstance;
			Assert.True(RunUntil(() => ProductsController.Initialized && MetaRewardedAdsController.Initialized));
			var coins = MetaControllers.Instance.Coins;
			// Coins are topped up by exactly ClaimCost, which makes the refill affordable whatever
			// the balance; coinsBefore is read after this top-up.
			coins.Add(refill.ClaimCost);
			int coinsBefore = coins.Count();
			TakeAllLives(lives);
			// hudLives is the Button wired as m_button of a MetaResourceInteractView bound to the
			// lives object.
			var hudLives = ViewButton<MetaResourceInteractView>("m_button", lives.GetObject());

			// The HUD's lives button opens the window; its product's purchase refills and thanks.
			hudLives.onClick.Invoke();
			var window = WindowManager.Instance.GetOpenWindow<MetaWindow_NoMoreLives>();
			Assert.True(RunUntil(() => window.state == Window.State.Opened));
			Assert.Same(refill, window.GetComponentInChildren<MetaProductPurchaseView>().GetObject());
			window.GetComponentInChildren<Button>().onClick.Invoke();
			// No frame runs between the click and these checks, so the count reaching Limit and
			// the coins dropping by ClaimCost both happen inside the click.
			Assert.Equal(lives.GetObject().Limit, lives.Count());
			Assert.Equal(coinsBefore - refill.ClaimCost, coins.Count());
			Assert.True(RunUntil(() => window.state == Window.State.Closed));
			var thanks = WindowManager.Instance.GetOpenWindow<MetaWindow_LivesRefilled>();
			Assert.NotNull(thanks);
			// IsAdReward false marks the paid refill, unlike the ad path below. With the count
			// full, no refill is pending, so NextRefillTime is null.
			Assert.False(((MetaWindow_LivesRefilled.RefillWindowContext)thanks.context).IsAdReward);
			Assert.Null(lives.GetObject().NextRefillTime);
			Assert.True(RunUntil(() => thanks.state == Window.State.Opened));
			WindowManager.Instance.CloseWindow(thanks);
			Assert.True(RunUntil(() => thanks.state == Window.State.Closed));

			// The ad's extra life.
			TakeAllLives(lives);
			hudLives.onClick.Invoke();
			window = WindowManager.Instance.GetOpenWindow<MetaWindow_NoMoreLives>();
			Assert.True(RunUntil(() => window.state == Window.State.Opened));
			window.GetComponentInChildren<MetaExtraLiveAdView>().GetComponent<Button>().onClick.Invoke();
			// The ad's reward arrives only after frames have run, so the test waits for the thanks
			// window. On timeout the message adds whether the SDK reports a rewarded video as
			// available.
			Assert.True(RunUntil(() => WindowManager.Instance.GetOpenWindow<MetaWindow_LivesRefilled>() != null), "ad " + AppicPlay.APSDK.isRewardVideoADAvaliable() + Log());
			Assert.True(lives.Count() >= 1);
			Assert.True(((MetaWindow_LivesRefilled.RefillWindowContext)WindowManager.Instance.GetOpenWindow<MetaWindow_LivesRefilled>().context).IsAdReward);
			Assert.True(RunUntil(() => window.state == Window.State.Closed));

			// Waiting: one life a refill period; an open window closes when lives come back.
			lives.GetObject().Count = 0;
			var next = lives.GetObject().NextRefillTime.Value;
			hudLives.onClick.Invoke();
			window = WindowManager.Instance.GetOpenWindow<MetaWindow_NoMoreLives>();
			Assert.True(RunUntil(() => window.state == Window.State.Opened));
			// Worked example: if next is 30 s away, the offset is 31 s, so the meta clock stands
			// one second past the first refill. Two seconds of running then give exactly one life,
			// and the open window closes by itself.
			Offset(next - DateTime.UtcNow + TimeSpan.FromSeconds(1));
			RunSeconds(2);
			Assert.Equal(1, lives.Count());
			Assert.True(RunUntil(() => window.state == Window.State.Closed));
			// This offset puts the clock RefillTime × Limit seconds past the first refill; with a
			// limit of 5 that is five more periods. That is enough to reach Limit, after which no
			// refill is pending.
			Offset(next - DateTime.UtcNow + TimeSpan.FromSeconds(lives.GetObject().RefillTime * lives.GetObject().Limit.Value));
			RunSeconds(2);
			Assert.Equal(lives.GetObject().Limit, lives.Count());
			Assert.Null(lives.GetObject().NextRefillTime);
		}
	

		[Fact]
		public void PlayALevelFromTheMap_WinItAndComeBack_ThenLoseTheNext()
		{
			LevelPrefabs();
			StartOnMap();
			var lives = Lives();
			var controllers = MetaControllers.Instance;
			// Balances are taken before playing, so the rewards can be checked as differences.
			int coins = controllers.Coins.Count(), flames = controllers.Flames.Count();
			var path = MetaLevelPath.MainPath;
			var level = path.CurrLevel;
			Assert.Equal(1, level.Number);

			// The explore window closing marks the level as started. At that point one life is
			// spent, Tries is 1, and the level is the current Match3 level.
			var explore = OpenLevel(level);
			Assert.True(RunUntil(() => explore.state == Window.State.Closed));
			Assert.Equal(lives.GetObject().Limit - 1, lives.Count());
			Assert.Equal(1, level.Tries);
			Assert.Same(level, MetaMatch3Level.CurrentLevel);
			var screen = InGameplay();
			Assert.Same(level, screen.Match3Level);

			// The board reports the win: the life comes back, the rewards are paid, the summary shows.
			screen.Win(12);
			Assert.True(level.Finished);
			Assert.Equal(lives.GetObject().Limit, lives.Count());
			Assert.Equal(coins + path.CoinsReward, controllers.Coins.Count());
			Assert.Equal(flames + path.m_flamesReward, controllers.Flames.Count());
			var summary = WindowManager.Instance.GetOpenWindow<MetaWindow_Match3Summary>();
			Assert.True(RunUntil(() => summary.state == Window.State.Opened));
			summary.GetComponentInChildren<Button>().onClick.Invoke();
			// The summary's button leads back to the meta scene. The wait needs InMeta with
			// loading done, and the path has then advanced to level 2.
			Assert.True(RunUntil(() => SceneLoader.Instance.InMeta && !SceneLoader.Instance.IsLoading), Log());
			Assert.Equal(2, path.CurrLevelNumber);

			// The next one lost: the life stays spent and the loss is counted.
			level = path.CurrLevel;
			StartOnMap();
			explore = OpenLevel(level);
			screen = InGameplay();
			// A loss keeps the life spent, counts one consecutive loss and leaves the out-of-moves
			// window open.
			screen.Lose();
			Assert.False(level.Finished);
			Assert.Equal(lives.GetObject().Limit - 1, lives.Count());
			Assert.Equal(1, path.ConsecutiveLoses);
			Assert.NotNull(WindowManager.Instance.GetOpenWindow<MetaWindow_LevelOutOfMoves>());
		}

		[Fact]
		public void LevelViewsPlayButton_ClosesItsWindow_AndOpensTheCurrentLevel()
		{
			LevelPrefabs();
			// A window holding the level view (here the lives-refilled one).
			var prefab = WindowPrefab<MetaWindow_LivesRefilled>();
			prefab.AddComponent<MetaWindow_LivesRefilled>();
			// No object is passed, so only the explore view's m_playButton is placed inside the
			// window prefab.
			ViewButton<MetaLevelExploreView>("m_playButton", parent: prefab.transform);
			StartOnMap();
			var refilled = Open<MetaWindow_LivesRefilled>();

			// The press opens MetaWindow_LevelExplore on the path's current level and closes the
			// window that holds the view.
			refilled.GetComponentInChildren<Button>().onClick.Invoke();
			var explore = WindowManager.Instance.GetOpenWindow<MetaWindow_LevelExplore>();
			Assert.NotNull(explore);
			Assert.Same(MetaLevelPath.MainPath.CurrLevel, explore.LevelToExplore);
			Assert.True(RunUntil(() => refilled.state == Window.State.Closed && explore.state == Window.State.Opened));
		}

		[Fact]
		public void PlayWithoutLives_StaysOnTheMap_AndOffersLives()
		{
			LevelPrefabs();
			StartOnMap();
			var lives = Lives();
			TakeAllLives(lives);
			var level = MetaLevelPath.MainPath.CurrLevel;

			// With no lives left, opening the level brings up the no-more-lives window. Ten frames
			// later the explore window is still open with its button interactable, no try is
			// counted and no scene load has started.
			var explore = OpenLevel(level);
			Assert.True(RunUntil(() => WindowManager.Instance.GetOpenWindow<MetaWindow_NoMoreLives>() != null));
			EngineLoop.RunFrames(10);
			Assert.Equal(Window.State.Opened, explore.state);
			Assert.True(explore.GetComponentInChildren<Button>().interactable);
			Assert.Equal(0, level.Tries);
			Assert.True(SceneLoader.Instance.InMeta);
			Assert.False(SceneLoader.Instance.IsLoading);
		}
	

		[Fact]
		public void UnlimitedLives_LetLevelsStartWithoutALife_UntilTheyRunOut()
		{
			StartOnMap();
			var lives = Lives();
			var unlimited = Find<MetaProduct>("UnlimitedLives1h");
			// Coins are topped up by the product's ClaimCost so the purchase succeeds.
			MetaControllers.Instance.Coins.Add(unlimited.ClaimCost);
			ProductsController.Instance.Purchase(unlimited);
			Assert.True(lives.GetObject().UnlimitedEnergy);
			int count = lives.Count();

			// While lives are unlimited, Take succeeds but leaves the count unchanged and starts
			// no refill timer.
			Assert.True(lives.Take(1));
			Assert.Equal(count, lives.Count());
			Assert.Null(lives.GetObject().NextRefillTime);

			// Moves the clock one minute past the end of the unlimited period. Take then spends a
			// real life again.
			Offset(lives.GetObject().UnlimitedEnergyRemainingTime + TimeSpan.FromMinutes(1));
			RunSeconds(2);
			Assert.False(lives.GetObject().UnlimitedEnergy);
			Assert.True(lives.Take(1));
			Assert.Equal(count - 1, lives.Count());
		}

		[Fact]
		public void Refill_GivesALifeEachPeriod_KeepingThePartOfAPeriodAlreadyWaited()
		{
			StartOnMap();
			var lives = Lives();
			var life = lives.GetObject();
			Assert.True(lives.Take(1));
			Assert.True(lives.Take(1));
			var period = TimeSpan.FromSeconds(life.RefillTime);
			var first = life.NextRefillTime.Value;
			// The first refill is due one period after the first Take, with five seconds of
			// tolerance for the frames already run.
			Assert.Equal(DateTime.UtcNow + period, first, TimeSpan.FromSeconds(5));

			// A period and a half: one life back, the next due half a period later.
			Offset(period + TimeSpan.FromTicks(period.Ticks / 2));
			RunSeconds(2);
			Assert.Equal(life.Limit - 1, lives.Count());
			Assert.Equal(first + period, life.NextRefillTime.Value);

			// Taking a life meanwhile keeps the running period.
			Assert.True(lives.Take(1));
			Assert.Equal(first + period, life.NextRefillTime.Value);
		}
	}
}
