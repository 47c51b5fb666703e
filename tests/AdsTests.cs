using System;
using System.Linq;
using System.Reflection;
using AM.MetaSystem;
using AM.WindowSystem;
using AppicPlay;
using MetaModel;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class AdsTests : GameObjectsTest
	{
		/// <summary>
		/// Read when the test object is created, before the constructor overwrites it, so Dispose
		/// can restore it.
		/// </summary>
		readonly string m_previousPing = Environment.GetEnvironmentVariable(InternetManager.PingAddressesProperty);

		/// <summary>The ad SDK as new: nothing initialized, and no hub of an earlier world still listening to its events; the connection test pings this machine.</summary>
		public AdsTests()
		{
			ResetSdk();
			Environment.SetEnvironmentVariable(InternetManager.PingAddressesProperty, "127.0.0.1");
		}

		public override void Dispose()
		{
			// The world is cleared first, then the SDK is reset again and the ping address
			// restored.
			base.Dispose();
			ResetSdk();
			Environment.SetEnvironmentVariable(InternetManager.PingAddressesProperty, m_previousPing);
		}

		static void ResetSdk()
		{
			APSDK.Reset();
			// Every static non-public delegate field of APSDK, such as an event's backing field,
			// is set to null, which drops any handlers still attached.
			foreach (var f in typeof(APSDK).GetFields(BindingFlags.Static | BindingFlags.NonPublic))
				if (typeof(Delegate).IsAssignableFrom(f.FieldType)) f.SetValue(null, null);
		}

		/// <summary>The ad hub as the game's scene holds it, with its config asset.</summary>
		static AppicHub Hub()
		{
			var go = Inactive("AppicHub");
			var hub = go.AddComponent<AppicHub>();
			var config = ScriptableObject.CreateInstance<AppicConfig>();
			config.appInfo = "dragon-island|android";
			config.interstitialIds = new string[0];
			Set(hub, "appicConfig", config);
			go.SetActive(true);
			return hub;
		}

		/// <summary>The meta data loaded with the controllers the ads grant through, the connection test, and the ads controller.</summary>
		static MetaRewardedAdsController Ads()
		{
			StartMeta();
			// Reading EarlyInstance creates each singleton. ToString only discards the value.
			MetaControllers.EarlyInstance.ToString();
			ProductsController.EarlyInstance.ToString();
			WindowManager.EarlyInstance.ToString();
			InternetManager.EarlyInstance.ToString();
			var ads = MetaRewardedAdsController.EarlyInstance;
			// Every one of these singletons must finish initializing before a test clicks an ad.
			Assert.True(RunUntil(() => MetaRewardedAdsController.Initialized && MetaControllers.Initialized && ProductsController.Initialized && WindowManager.Initialized
				&& InternetManager.Initialized));
			return ads;
		}

		/// <summary>The ad played to its end and closed, with its reward given.</summary>
		static void Watched(Func<bool> rewarded) { Assert.True(RunUntil(() => rewarded() && AppicHub.IsRewardVideoAvailable(), 10)); }

		/// <summary>The prize window's prefab: its container shows the prize's contents, one view each.</summary>
		static void ShopPrizePrefab()
		{
			// Every prize content is shown through this one item prefab inside the container.
			var item = Resources.AddPrefab("Prize item").AddComponent<MetaContext>();
			var prefab = Resources.AddPrefab("Assets/_Bundles/UI/UI_Commons/Prefabs/MetaWindows/Purchases/MetaWindow_ShopPrize");
			var container = Child("Prizes", prefab.transform, true).AddComponent<MetaContainer>();
			Set(container, "m_prefabs", new[] { item });
			Set(prefab.AddComponent<MetaWindow_ShopPrize>(), "m_objectsContainer", container);
		}

		static MetaObject ShownPrize()
		{
			MetaWindow_ShopPrize window = null;
			Assert.True(RunUntil(() => (window = WindowManager.Instance.GetOpenWindow<MetaWindow_ShopPrize>()) != null && window.state == Window.State.Opened));
			// Single fails unless exactly one prize view is shown. The window is then closed so
			// the next watch can open it again.
			var shown = ((MetaContainer)Get(window, "m_objectsContainer")).Contents.Single().GetObject();
			window.CloseWindow();
			Assert.True(RunUntil(() => window.state == Window.State.Closed));
			return shown;
		}

		/// <summary>
		/// Raising cheatOffset moves the meta clock a day ahead, which is how the tests reach a new
		/// local day.
		/// </summary>
		static void NextDay() { MetaTimeManager.Instance.cheatOffset += TimeSpan.FromDays(1); }

		[Fact]
		public void ExtraMovesAd_WatchedToTheEnd_GivesTheMovesOnce()
		{
			Hub();
			var ads = Ads();
			var ad = Find<MetaExtraMovesAd>("ExtraMovesAd");
			Assert.False(ad.Locked);
			var watch = ViewButton<MetaExtraMovesAdView>("m_adButton", ad);

			// Invoking onClick directly bypasses the active and interactable checks that Click
			// goes through.
			watch.onClick.Invoke();
			// The reward is not immediate: the bonus appears only once the video has played.
			Assert.False(ad.BonusActivated);
			Watched(() => ad.BonusActivated);
			Assert.Equal(1, ad.TodayUsage);
			// The bonus grants 5 moves once. A second call finds none left and returns 0.
			Assert.Equal(5, ads.UseExtraMovesIfAvailable());
			Assert.Equal(0, ads.UseExtraMovesIfAvailable());
		}

		[Fact]
		public void ExtraMovesAd_StopsAtTheDailyLimit_AndWhileABonusIsUnused_UntilTheLocalDayChanges()
		{
			Hub();
			var ads = Ads();
			var ad = Find<MetaExtraMovesAd>("ExtraMovesAd");
			var watch = ViewButton<MetaExtraMovesAdView>("m_adButton", ad);
			watch.onClick.Invoke();
			Watched(() => ad.BonusActivated);
			// A second watch while the bonus is still unused gives nothing, so usage stays at 1.
			watch.onClick.Invoke();
			EngineLoop.RunFrames(10);
			Assert.Equal(1, ad.TodayUsage);
			// Each round spends the waiting bonus and watches again, which takes usage from 1 to
			// 3.
			for (int watched = 1; watched < 3; watched++)
			{
				Assert.Equal(5, ads.UseExtraMovesIfAvailable());
				watch.onClick.Invoke();
				Watched(() => ad.BonusActivated);
			}
			// Spends the last bonus, so the next refusal comes from the daily limit alone.
			ads.UseExtraMovesIfAvailable();
			Assert.Equal(3, ad.TodayUsage);

			watch.onClick.Invoke();
			EngineLoop.RunFrames(10);
			Assert.False(ad.BonusActivated);

			// After a day, TodayUsage reads 0 and a watch works again.
			NextDay();
			Assert.Equal(0, ad.TodayUsage);
			watch.onClick.Invoke();
			Watched(() => ad.BonusActivated);
		}

		[Fact]
		public void CrystalBall_QueuesItsCutScene_ThenOnceUnlockedGivesItsPrizesInTurnUpToTheDailyLimit()
		{
			Hub();
			ShopPrizePrefab();
			CutSceneQueueManager.EarlyInstance.ToString();
			Ads();
			var ball = Find<MetaCrystalBallAd>("CrystalBallAd");
			var coins = Find<MetaResource>("Res_Coins");
			var hammer = Find<MetaResource>("PU_Parrot");
			Assert.True(ball.Locked);
			// The ball starts locked with its cut scene queued, and a click while it is locked
			// gives nothing.
			Assert.Equal(MetaQueueableCutScene.CutSceneState.Queued, ball.CutScene.State);
			var watch = ViewButton<MetaCrystalBallButtonsHandlerView>("m_watchAdButton", ball);
			watch.onClick.Invoke();
			EngineLoop.RunFrames(10);
			Assert.Equal(0, ball.TodayUsage);

			// The cut scene's sequence unlocks it.
			ball.Locked = false;
			Assert.Equal(MetaCrystalBallAd.State.ReadyToWatch, ball.CrystalBallState);
			int coinsBefore = coins.Count, hammersBefore = hammer.Count;
			// The first watch gives 100 coins, moves the ball to its second stage and shows
			// Coins100 as the prize.
			watch.onClick.Invoke();
			Watched(() => ball.TodayUsage == 1);
			Assert.Equal(coinsBefore + 100, coins.Count);
			Assert.Equal(MetaCrystalBallAd.State.ReadyToWatchSecondStage, ball.CrystalBallState);
			Assert.Same(Find<MetaProductContent>("Coins100"), ShownPrize());

			// The second watch gives three of PU_Parrot, shows Hammerx3, and reaches the limit at
			// two uses.
			watch.onClick.Invoke();
			Watched(() => ball.TodayUsage == 2);
			Assert.Equal(hammersBefore + 3, hammer.Count);
			Assert.Same(Find<MetaProductContent>("Hammerx3"), ShownPrize());
			Assert.Equal(MetaCrystalBallAd.State.LimitReached, ball.CrystalBallState);
			// A click past the limit changes neither usage nor coins.
			watch.onClick.Invoke();
			EngineLoop.RunFrames(10);
			Assert.Equal(2, ball.TodayUsage);
			Assert.Equal(coinsBefore + 100, coins.Count);

			NextDay();
			// A new day restores ReadyToWatch, with usage back at 0.
			Assert.Equal(MetaCrystalBallAd.State.ReadyToWatch, ball.CrystalBallState);
			Assert.Equal(0, ball.TodayUsage);
		}

		[Fact]
		public void CrystalBall_StillLocked_GivesNothing_AlsoAfterTheLocalDayChanges()
		{
			Hub();
			ShopPrizePrefab();
			Ads();
			var ball = Find<MetaCrystalBallAd>("CrystalBallAd");
			var coins = Find<MetaResource>("Res_Coins");
			Assert.True(ball.Locked);
			// A new day does not unlock the ball, so the click still gives no coins.
			NextDay();
			int coinsBefore = coins.Count;

			ViewButton<MetaCrystalBallButtonsHandlerView>("m_watchAdButton", ball).onClick.Invoke();
			EngineLoop.RunFrames(10);
			Assert.Equal(0, ball.TodayUsage);
			Assert.Equal(coinsBefore, coins.Count);
		}

		[Fact]
		public void ExtraLifeAd_ClosesTheNoMoreLivesWindow_GivesALife_AndShowsTheRefill()
		{
			Hub();
			Ads();
			var lives = Find<MetaRenewableResource>("Res_Lives");
			// Takes every life, so the no-more-lives window opens with none left.
			MetaControllers.Instance.Lives.Take(lives.Count);
			var noMoreLives = WindowManager.Instance.OpenWindow<MetaWindow_NoMoreLives>();
			Assert.True(RunUntil(() => noMoreLives.state == Window.State.Opened));
			var ad = Find<MetaExtraLiveAd>("ExtraLiveAd");

			ViewButton<MetaExtraLiveAdView>("m_adButton", ad).onClick.Invoke();
			// The ad grants exactly one life, and the window then closes and the refill window
			// shows.
			Watched(() => lives.Count == 1);
			Assert.True(RunUntil(() => noMoreLives.state == Window.State.Closed));
			Assert.NotNull(WindowManager.Instance.GetOpenWindow<MetaWindow_LivesRefilled>());
			// The ad records its use at the meta clock's local time, within five seconds, and is
			// then unavailable.
			Assert.Equal(MetaTimeManager.Instance.localNow, ad.LastUsedTimeStamp, TimeSpan.FromSeconds(5));
			Assert.False(ad.IsAdAvailable);
		}

		[Fact]
		public void AdNotReady_RewardsNothing_BeforeTheSdkStartsOrWhileAVideoPlays_ASecondHubStandsAside()
		{
			// Ads runs without Hub, so the SDK has no hub yet and the first click rewards nothing.
			Ads();
			var ad = Find<MetaExtraMovesAd>("ExtraMovesAd");
			var watch = ViewButton<MetaExtraMovesAdView>("m_adButton", ad);
			watch.onClick.Invoke();
			EngineLoop.RunFrames(10);
			Assert.Equal(0, ad.TodayUsage);

			Hub();
			// A second hub is created on purpose; even with two hubs, only one reward follows.
			Hub();
			watch.onClick.Invoke();
			// The second click comes while the first video plays and gets no reward, so usage ends
			// at 1.
			watch.onClick.Invoke();
			Watched(() => ad.BonusActivated);
			EngineLoop.RunFrames(10);
			Assert.Equal(1, ad.TodayUsage);
		}
	}
}
