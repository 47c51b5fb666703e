/*
 * Tests shift the game's clock with Offset and restart the game to move the daily reward calendar
 * between days, then claim through the reward window's claim or advert button. PrizeWindows
 * records every prize window the window manager opens. Claim opens the reward window, presses
 * claim and waits for the window to close. Prize then checks that exactly one prize window opened
 * since the last claim, closes it and clears the record. Assertions compare the coin count, the
 * prize's product and multiplier, and the calendar's day index and streak.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AM.MetaSystem;
using AM.WindowSystem;
using MetaModel;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>The daily reward: a reward a day (doubled after an ad), the next one each new day, from the start again after a missed day.</summary>
	public class MetaGameDailyRewardTests : MetaGameTest
	{
		/// <summary>MetaWindow_DailyReward as its prefab holds it: the claim and advert buttons.</summary>
		static void DailyRewardPrefab()
		{
			var prefab = WindowPrefab<MetaWindow_DailyReward>();
			var claim = Child<Button>(prefab, "Claim");
			var advert = Child<Button>(prefab, "Advert");
			var window = prefab.AddComponent<MetaWindow_DailyReward>();
			SetField(window, "m_claimButton", claim);
			SetField(window, "m_advertButton", advert);
		}

		static MetaDailyReward Calendar() { return Find<MetaDailyReward>("DailyReward"); }

		/// <summary>
		/// Days are counted from 1, so Day(1) is Products[0].
		/// </summary>
		static MetaProduct Day(int day) { return Calendar().Products[day - 1]; }

		/// <summary>
		/// Single throws unless the product holds exactly one content entry; that entry's Value is
		/// taken as the coin amount.
		/// </summary>
		static int CoinsOf(MetaProduct product) { return product.Content.Single().Value; }

		/// <summary>The window opened as the queue opens it; its claim button pressed, until its prize is shown.</summary>
		static MetaWindow_ShopPrize Claim(List<Window> prizes)
		{
			var window = Open<MetaWindow_DailyReward>();
			Click(GetField<Button>(window, "m_claimButton"));
			Assert.True(RunUntil(() => window.state == Window.State.Closed));
			return Prize(prizes);
		}

		static MetaWindow_ShopPrize Prize(List<Window> prizes)
		{
			var prize = Opened<MetaWindow_ShopPrize>();
			// A few frames pass so that a second prize window, had one opened, is in the list
			// before Assert.Single counts it.
			EngineLoop.RunFrames(3);
			Assert.Single(prizes);
			Close(prize);
			prizes.Clear();
			return prize;
		}

		static List<Window> PrizeWindows()
		{
			var opened = new List<Window>();
			// The handler stays subscribed for the rest of the test and keeps adding to the list
			// it captured.
			WindowManager.Instance.WindowOpening += w => { if (w is MetaWindow_ShopPrize) opened.Add(w); };
			return opened;
		}

		[Fact]
		public void FirstStart_QueuesTheDailyReward_WhoseClaimGivesTheFirstDaysReward()
		{
			DailyRewardPrefab();
			ShopPrizePrefab();
			StartMeta();
			Assert.False(Calendar().Locked);
			Assert.True(WindowQueueManager.Instance.IsQueueContains<MetaWindow_DailyReward>());
			var prizes = PrizeWindows();
			var coins = Coins.Count();

			var prize = Claim(prizes);

			Assert.Equal(coins + CoinsOf(Day(1)), Coins.Count());
			Assert.Same(Day(1), ((ShopPrizeWindowContext)prize.context).Product);
			Assert.True(Calendar().ClaimedFirstTime);
		}

		[Fact]
		public void ClaimAfterTheAd_GivesTheRewardTwice()
		{
			DailyRewardPrefab();
			ShopPrizePrefab();
			StartMeta();
			AdsHub();
			var prizes = PrizeWindows();
			var coins = Coins.Count();

			var window = Open<MetaWindow_DailyReward>();
			Click(GetField<Button>(window, "m_advertButton"));

			var prize = Opened<MetaWindow_ShopPrize>();
			// The ad path pays double: with 50 coins for day 1, the balance rises by 100. The
			// reward window is already closed by the time the prize opens.
			Assert.Equal(coins + 2 * CoinsOf(Day(1)), Coins.Count());
			Assert.Equal(Window.State.Closed, window.state);
			Assert.Equal(2, ((ShopPrizeWindowContext)prize.context).RewardMultiplier);
			Assert.Equal(2 * CoinsOf(Day(1)), GetField<MetaContainer>(prize, "m_objectsContainer").Contents.Single().GetProperty(MetaProperties.Count));
		}

		[Fact]
		public void NextDay_BringsTheNextReward_AndAMissedDayStartsTheCalendarAgain()
		{
			DailyRewardPrefab();
			ShopPrizePrefab();
			StartMeta();
			var prizes = PrizeWindows();
			Claim(prizes);
			var coins = Coins.Count();

			Offset(TimeSpan.FromDays(1));
			Assert.Equal(1, Calendar().CurrentDayIndex);
			Assert.Equal(1, Calendar().ClaimStreak);
			Assert.True(WindowQueueManager.Instance.IsQueueContains<MetaWindow_DailyReward>());
			Claim(prizes);
			Assert.Equal(coins + CoinsOf(Day(2)), Coins.Count());

			// Offset sets the total shift, so going from 1 to 3 days skips day 2. The missed day
			// puts both index and streak back to 0, and the next claim pays Day(1) again.
			Offset(TimeSpan.FromDays(3));
			Assert.Equal(0, Calendar().CurrentDayIndex);
			Assert.Equal(0, Calendar().ClaimStreak);
			var prize = Claim(prizes);
			Assert.Same(Day(1), ((ShopPrizeWindowContext)prize.context).Product);
			Assert.Equal(coins + CoinsOf(Day(2)) + CoinsOf(Day(1)), Coins.Count());
		}

		[Fact]
		public void LaunchOnTheNextDay_QueuesTheNextReward_AndTheAdLimitsAreNew_ASameDayLaunchQueuesNothing()
		{
			DailyRewardPrefab();
			ShopPrizePrefab();
			// The start scene holds the ads controller too; the first launch is on the day before (the game's clock).
			UnityEngine.SceneManagement.SceneManager.SetSceneBuilder("Start", () => { BuildStartScene(); new GameObject("Ads").AddComponent<MetaRewardedAdsController>(); });
			MetaTimeManager.EarlyInstance.cheatOffset = TimeSpan.FromDays(-1);
			StartMeta();
			var prizes = PrizeWindows();
			Claim(prizes);
			Find<MetaExtraMovesAd>("ExtraMovesAd").TodayUsage = 3;
			var coins = Coins.Count();

			Restart();
			// The ads controller comes from the start scene, so the test waits for it after the
			// restart.
			Assert.True(RunUntil(() => MetaRewardedAdsController.Initialized));
			EngineLoop.RunFrames(2);
			Assert.Equal(1, Calendar().ClaimStreak);
			// A restart on a new day resets the ad's daily usage from 3 to 0.
			Assert.Equal(0, Find<MetaExtraMovesAd>("ExtraMovesAd").TodayUsage);
			Assert.True(WindowQueueManager.Instance.IsQueueContains<MetaWindow_DailyReward>());
			prizes = PrizeWindows();
			Assert.Same(Day(2), ((ShopPrizeWindowContext)Claim(prizes).context).Product);
			Assert.Equal(coins + CoinsOf(Day(2)), Coins.Count());

			Restart();
			EngineLoop.RunFrames(2);
			// A second launch on the same day queues no reward and leaves the streak at 1.
			Assert.False(WindowQueueManager.Instance.IsQueueContains<MetaWindow_DailyReward>());
			Assert.Equal(1, Calendar().ClaimStreak);
		}

		[Fact]
		public void Calendar_StaysOnItsFirstDayUntilAClaim_AndAfterItsSeventhDayStartsOver()
		{
			ShopPrizePrefab();
			StartMeta();
			var calendar = Calendar();
			Offset(TimeSpan.FromDays(1));
			Assert.Equal(0, calendar.CurrentDayIndex);

			// The claim goes through the controller directly, so this test needs no reward window
			// prefab.
			DailyRewardController.Instance.Claim();
			for (int day = 2; day <= 8; day++)
			{
				Offset(TimeSpan.FromDays(day));
				// After day 1's claim the index follows the day and wraps around: day 2 gives 1,
				// day 7 gives 6 and day 8 gives 0.
				Assert.Equal((day - 1) % 7, calendar.CurrentDayIndex);
			}
			Assert.Equal(7, calendar.ClaimStreak);
			// Past the seventh day, the reward to claim is the first day's product again.
			Assert.Same(Day(1), DailyRewardController.Instance.GetRewardToClaim());
		}
	}
}
