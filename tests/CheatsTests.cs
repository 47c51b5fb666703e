/*
 * Tests the debug panel's cheat actions in a meta scene built per test. Cheats waits for the meta
 * controllers and time manager, then returns SROptions.Current. RestartHard triggers a hard
 * restart and waits until restart mode is back to None and the controllers are initialized again.
 * After that, Find returns new meta object instances, so tests look them up again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AM;
using AM.MetaSystem;
using MetaModel;
using UniRx;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class CheatsTests : GameObjectsTest
	{
		/// <summary>The game started in its meta scene, the debug panel set up as the development build does.</summary>
		public CheatsTests()
		{
			BuildMetaScene();
			SRDebug.Init();
		}

		static SROptions Cheats()
		{
			// Touching EarlyInstance creates the singleton so the wait below can finish.
			MetaControllers.EarlyInstance.ToString();
			Assert.True(RunUntil(() => MetaControllers.Initialized && MetaTimeManager.Initialized));
			return SROptions.Current;
		}

		static void RestartHard(SROptions cheats)
		{
			cheats.RestartAppHard();
			Assert.True(RunUntil(() => App.RestartMode == RestartMode.None));
			MetaControllers.EarlyInstance.ToString();
			Assert.True(RunUntil(() => MetaControllers.Initialized));
		}

		[Fact]
		public void ResourceCheats_ChangeTheCounts_AlsoAfterTheAppRestarted_ThePainterDragonCheatUnlocksIt()
		{
			var cheats = Cheats();
			var coins = Find<MetaResource>("Res_Coins");
			var lives = Find<MetaRenewableResource>("Res_Lives");

			cheats.AddCoins1000();
			// A new game starts with 500 coins, so adding 1000 gives 1500.
			Assert.Equal(1500, coins.Count);
			cheats.TakeLives1();
			Assert.Equal(4, lives.Count);
			// Dropping below the maximum of 5 lives starts a refill timer, and restoring them
			// clears it.
			Assert.NotNull(lives.NextRefillTime);
			cheats.RestoreLifes();
			Assert.Equal(5, lives.Count);
			Assert.Null(lives.NextRefillTime);
			cheats.TakeCoins1000();
			Assert.Equal(500, coins.Count);
			cheats.AddFlames10();
			Assert.Equal(Find<MetaResource>("Res_Flames").InitialCount + 10, Find<MetaResource>("Res_Flames").Count);
			cheats.UnlockPainterDragon();
			Assert.False(Find<MetaNPC>("Dragon_Painter").Locked);
			EngineLoop.RunFrames(1);

			RestartHard(cheats);
			var coinsAfterRestart = Find<MetaResource>("Res_Coins");
			// The restart rebuilt the objects but kept the count: 1500 - 1000 = 500 before the
			// restart, so adding 1000 gives 1500 again.
			Assert.NotSame(coins, coinsAfterRestart);
			cheats.AddCoins1000();
			Assert.Equal(1500, coinsAfterRestart.Count);
		}

		[Fact]
		public void TimeCheats_MoveTheMetaClock_TheDayChangesOncePerDayCrossed_ResetGoesBack()
		{
			var cheats = Cheats();
			var time = MetaTimeManager.Instance;
			var changes = new List<string>();
			cheats.PropertyChanged += (sender, property) => changes.Add(property);
			var previousDays = new List<DateTime>();
			time.LocalDayChanged().Subscribe(previousDays.Add);
			var today = time.localNow.Date;

			cheats.Add15Minutes();
			cheats.Add1Day();
			// 15 minutes plus one day is an offset of 1455 minutes.
			Assert.Equal(TimeSpan.FromMinutes(24 * 60 + 15), time.cheatOffset);
			// LocalDayChanged emits the day being left. Crossing one day gives one emission:
			// today.
			Assert.Equal(new[] { today }, previousDays);
			Assert.Equal(new[] { "CurrentTime", "CurrentTime" }, changes);
			Assert.Equal((DateTime.UtcNow + time.cheatOffset).ToString(), cheats.CurrentTime);

			cheats.ResetTime();
			Assert.Equal(TimeSpan.Zero, time.cheatOffset);
			// Resetting moves back across the day boundary and emits the day left, today + 1.
			Assert.Equal(new[] { today, today.AddDays(1) }, previousDays);
		}

		static byte[] SavedBytes()
		{
			// An empty array when no save exists yet, so comparisons still work.
			return File.Exists(MetaLocalSaveWriter.SaveFileCurrentPath) ? File.ReadAllBytes(MetaLocalSaveWriter.SaveFileCurrentPath) : new byte[0];
		}

		[Fact]
		public void SaveCheats_ForceSaveWritesAtOnce_ResetSaveStartsTheGameNewAfterTheRestart()
		{
			var cheats = Cheats();
			EngineLoop.RunFrames(2);
			// With autosave suspended, frames alone must not change the file. Only ForceSave
			// writes.
			Meta.Instance.SuspendAutoSave = true;
			var saved = SavedBytes();
			Find<MetaResource>("Res_Coins").Count = 42;
			EngineLoop.RunFrames(2);
			Assert.Equal(saved, SavedBytes());
			cheats.ForceSave();
			Assert.NotEqual(saved, SavedBytes());
			// Set so the test can check that ResetSave clears player prefs as well as the save
			// folder.
			PlayerPrefs.SetInt("TutorialSeen", 1);

			RestartHard(cheats);
			Assert.Equal(42, Find<MetaResource>("Res_Coins").Count);

			cheats.ResetSave();
			Assert.False(Directory.Exists(MetaLocalSaveWriter.SaveDir));
			Assert.False(PlayerPrefs.HasKey("TutorialSeen"));
			RestartHard(cheats);
			// After the reset and restart, coins are back to the new-game count of 500.
			Assert.Equal(500, Find<MetaResource>("Res_Coins").Count);
		}
	}
}
