/*
 * Tests drive the lottery window only through its buttons and a shifted clock. Each test builds
 * the three lottery window prefabs, starts the meta, brings up the ad hub and opens the window on
 * the "Lottery" configuration. WatchAndSpin plays one full round, from ad to spin to prize window,
 * and Won reads what that round paid. Offset sets the clock's whole shift from real time rather
 * than adding to it, so a test that waits more than once must pass the running total, as the
 * daily-attempts test does.
 */
using System;
using System.Linq;
using AM.MetaSystem;
using AM.WindowSystem;
using MetaModel;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>The lottery: an ad unlocks a spin, which wins a prize; every few spins a bonus prize; then the wheel renews.</summary>
	public class MetaGameLotteryTests : MetaGameTest
	{
		/// <summary>
		/// MetaWindow_Lottery as its prefab holds it: the wheel and its tick, a slot per prize, the spin and advert
		/// buttons (each the group shown when it can be used), the attempts bar.
		/// </summary>
		static void LotteryPrefab(int prizes)
		{
			// Three prefabs are registered here: the lottery window, the prize window and the
			// bonus prize window.
			var prefab = WindowPrefab<MetaWindow_Lottery>();
			var wheel = Child(prefab, "Wheel");
			var tick = Child(prefab, "Tick");
			var slots = Child(wheel, "Prizes");
			// One MetaContext slot is made per base prize; OpenLottery passes the configured prize
			// count.
			for (int i = 0; i < prizes; i++) Child<MetaContext>(slots, "Prize" + i);
			var spin = Child<Button>(prefab, "Spin");
			var advert = Child<Button>(prefab, "Advert");
			var bar = Child<SimpleProgressBar>(prefab, "Attempts");
			var window = prefab.AddComponent<MetaWindow_Lottery>();
			SetField(window, "m_lotteryWheel", (RectTransform)wheel.transform);
			SetField(window, "m_lotteryWheelTick", (RectTransform)tick.transform);
			SetField(window, "m_prizesParent", slots);
			SetField(window, "m_spinButton", spin);
			SetField(window, "m_advertButton", advert);
			// Each group is just its own button, so a button's activeInHierarchy tells which group
			// the window shows.
			SetField(window, "m_spinWheelGroup", new[] { spin.gameObject });
			SetField(window, "m_watchVideoGroup", new[] { advert.gameObject });
			SetField(window, "m_progressBar", bar);

			var prizePrefab = WindowPrefab<MetaWindow_LotteryPrize>();
			SetField(prizePrefab.AddComponent<MetaWindow_LotteryPrize>(), "m_objectsContainer", Container(prizePrefab, "Prizes"));

			var bonusPrefab = WindowPrefab<MetaWindow_LotteryBonusPrize>();
			var coins = Container(bonusPrefab, "Coins");
			var others = Container(bonusPrefab, "Others");
			var bonus = bonusPrefab.AddComponent<MetaWindow_LotteryBonusPrize>();
			SetField(bonus, "m_coinPrizeContainer", coins);
			SetField(bonus, "m_objectsContainer", others);
		}

		static MetaLotteryConfiguration Lottery() { return Find<MetaLotteryConfiguration>("Lottery"); }

		MetaWindow_Lottery OpenLottery()
		{
			// The prize count is read from the asset before StartMeta, because Lottery() goes
			// through Find, which searches Meta.Instance's loaded objects.
			LotteryPrefab(Resources.Load<MetaLotteryConfiguration>("Meta/Game/Lottery/Lottery").BasePrizes.Length);
			StartMeta();
			// AdsHub returns only once a reward video is available, so the advert button has an ad
			// to play.
			AdsHub();
			return Open<MetaWindow_Lottery>(new LotteryWindowContext(Lottery()));
		}

		static Button Spin(MetaWindow_Lottery window) { return GetField<Button>(window, "m_spinButton"); }
		static Button Advert(MetaWindow_Lottery window) { return GetField<Button>(window, "m_advertButton"); }

		/// <summary>Watches the ad, spins, and waits for the wheel to stop: the prize window the spin opens.</summary>
		static MetaWindow_LotteryPrize WatchAndSpin(MetaWindow_Lottery window)
		{
			// Before the ad only the advert group is shown; a spin is not offered without one.
			Assert.True(Advert(window).gameObject.activeInHierarchy);
			Assert.False(Spin(window).gameObject.activeInHierarchy);
			Click(Advert(window));
			// Frames run until the ad ends and the spin group appears; the recent warnings and
			// errors are appended to the failure message.
			Assert.True(RunUntil(() => Spin(window).gameObject.activeInHierarchy), "no spin after the ad" + Log());
			Click(Spin(window));
			// RunSeconds(4) runs ceil(4 / FrameTime) + 1 frames, letting the wheel stop before the
			// prize window is looked up.
			RunSeconds(4);
			return Opened<MetaWindow_LotteryPrize>();
		}

		/// <summary>The resource a prize window shows, and how much of it.</summary>
		static (MetaResource, int) Won(MetaWindow_LotteryPrize prize)
		{
			// Single() requires the prize window to carry exactly one product; ValueObject is the
			// resource and Value the amount.
			var content = ((LotteryPrizeWindowContext)prize.context).Products.Single();
			return ((MetaResource)content.ValueObject, content.Value);
		}

		[Fact]
		public void AdUnlocksASpin_WhichWinsABasePrize_AndTheWheelRenews()
		{
			var window = OpenLottery();
			var lottery = Lottery();

			var prize = WatchAndSpin(window);

			var (resource, value) = Won(prize);
			Assert.Contains(lottery.BasePrizes, p => p.Content.Single().ValueObject == resource && p.Content.Single().Value == value);
			// On a first spin nothing but the prize touches the resource, so its count is exactly
			// the initial count plus the prize.
			Assert.Equal(resource.InitialCount + value, resource.Count);
			Assert.Equal(1, lottery.DailyAttempts);
			// The ad is used up, so the next spin needs another one.
			Assert.False(lottery.WatchedAdvert);
			var renew = lottery.NextRefillTime.Value - MetaTimeManager.Instance.localNow;
			// The renew moment lies within the last minute below LotteryRenewTime; for a renew
			// time of 30 it must fall 29 to 30 minutes ahead, allowing for the time the spin took.
			Assert.InRange(renew.TotalMinutes, lottery.LotteryRenewTime - 1, lottery.LotteryRenewTime);
			Assert.False(Advert(window).gameObject.activeInHierarchy);
			// While the wheel waits, neither the advert group nor the spin group is shown.
			Assert.False(Spin(window).gameObject.activeInHierarchy);

			Close(prize);
			Assert.Null(WindowManager.Instance.GetOpenWindow<MetaWindow_LotteryBonusPrize>());
			// One minute past the renew time, one frame lets the window offer the advert again.
			Offset(TimeSpan.FromMinutes(lottery.LotteryRenewTime + 1));
			EngineLoop.Frame();
			Assert.True(Advert(window).gameObject.activeInHierarchy);
		}

		[Fact]
		public void EverySecondSpin_WinsABonusPrizeToo_ShownAfterThePrize()
		{
			var window = OpenLottery();
			var lottery = Lottery();
			// The test relies on the configuration giving the bonus on every second attempt.
			Assert.Equal(2, lottery.AttemptsToGetBigReward);
			var bonus = lottery.BonusPrizes.Single().Content.Single();
			var coins = Coins.GetObject();

			Close(WatchAndSpin(window));
			// The offset is set once here, since only one wait is needed before the second spin.
			Offset(TimeSpan.FromMinutes(lottery.LotteryRenewTime + 1));
			var before = coins.Count;
			var prize = WatchAndSpin(window);

			var (resource, value) = Won(prize);
			// The bonus coins are always added; the base prize adds to coins only when it, too,
			// was coins.
			Assert.Equal(before + bonus.Value + (resource == coins ? value : 0), coins.Count);
			// The bonus window does not open until the prize window is closed.
			Assert.Null(WindowManager.Instance.GetOpenWindow<MetaWindow_LotteryBonusPrize>());
			Close(prize);
			var bonusWindow = Opened<MetaWindow_LotteryBonusPrize>();
			// The bonus window shows the configured bonus product itself, not a copy.
			Assert.Same(lottery.BonusPrizes.Single(), ((LotteryBonusPrizeWindowContext)bonusWindow.context).Product);
		}

		[Fact]
		public void AfterTheDailyAttempts_TheWheelWaitsForTheNextDay()
		{
			var window = OpenLottery();
			var lottery = Lottery();
			// This is the running total of minutes; because Offset replaces the shift, each wait
			// adds to it (a renew time of 30 gives 31, 62, 93…).
			var minutes = 0;
			while (!lottery.AreDailyAttemptsUsed())
			{
				Close(WatchAndSpin(window));
				minutes += lottery.LotteryRenewTime + 1;
				Offset(TimeSpan.FromMinutes(minutes));
			}
			// The test expects the last spin of the day to have opened a bonus prize window, which
			// is closed here.
			Close(Opened<MetaWindow_LotteryBonusPrize>());

			EngineLoop.Frame();
			// TimeLeft stays positive because the wheel is waiting for the next day.
			Assert.True(lottery.TimeLeft > TimeSpan.Zero);
			Assert.False(Advert(window).gameObject.activeInHierarchy);

			// This is the span from the shifted now to the next local midnight.
			var tomorrow = MetaTimeManager.Instance.localNow.Date.AddDays(1) - MetaTimeManager.Instance.localNow;
			// The new shift keeps the minutes already offset and adds the span to midnight plus a
			// minute, so the clock passes midnight.
			Offset(TimeSpan.FromMinutes(minutes) + tomorrow + TimeSpan.FromMinutes(1));
			EngineLoop.Frame();
			// The new day resets the attempts to zero and brings the advert back.
			Assert.Equal(0, lottery.DailyAttempts);
			Assert.True(Advert(window).gameObject.activeInHierarchy);
		}
	}
}
