/*
 * Tests the daily challenge end to end on the fixture's scenes. ChallengePrefabs registers the
 * windows the challenge opens, StartChallenge loads the map and waits for the queue managers and
 * then the challenge manager, and PlayNextLevel and BackToTheMap carry one level from the
 * challenge window into gameplay and back. The tests win or lose levels, move the meta clock past
 * the challenge deadline through cheatOffset, and check the challenge's state, lives, points and
 * chests.
 */
using System;
using AM.WindowSystem;
using LandaBex;
using MetaModel;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>The daily challenge: activated once unlocked, its levels played on its own lives, its chests, its end.</summary>
	public class MetaFeaturesDailyChallengeTests : MetaFeaturesTest
	{
		/// <summary>The challenge's windows as their prefabs hold them.</summary>
		static void ChallengePrefabs()
		{
			LevelPrefabs();
			var challenge = WindowPrefab<MetaWindow_DailyChallenge>();
			// The Play button is the challenge window's only Button, so the GetComponentInChildren
			// call in PlayNextLevel finds it.
			SetField(challenge.AddComponent<MetaWindow_DailyChallenge>(), "m_exploreButton", Part<Button>(challenge, "Play"));
			var finished = WindowPrefab<MetaWindow_DailyChallengeFinished>();
			finished.AddComponent<MetaWindow_DailyChallengeFinished>();
			var prize = WindowPrefab<MetaWindow_RandomContentChestPrize>();
			var prizeWindow = prize.AddComponent<MetaWindow_RandomContentChestPrize>();
			SetField(prizeWindow, "m_tapToContinueButton", Part<Button>(prize, "Continue"));
			var coins = new GameObject("Coins");
			coins.transform.SetParent(prize.transform, false);
			// Both prize containers are inactive children of the prize prefab, and the window
			// receives them through its private fields.
			coins.SetActive(false);
			SetField(prizeWindow, "m_coinPrizeContainer", coins.AddComponent<AM.MetaSystem.MetaContainer>());
			var others = new GameObject("Others");
			others.transform.SetParent(prize.transform, false);
			others.SetActive(false);
			SetField(prizeWindow, "m_otherPrizeContainer", others.AddComponent<AM.MetaSystem.MetaContainer>());
		}

		/// <summary>On the map with the challenge's manager (and the cut-scene and pop-up queues it plays its tutorial through).</summary>
		static MetaDailyChallenge StartChallenge()
		{
			ChallengePrefabs();
			StartOnMap();
			// Touching EarlyInstance creates both queue managers, and the assert waits for both to
			// finish before the challenge manager is created, since the challenge plays its
			// tutorial through them.
			_ = WindowQueueManager.EarlyInstance;
			_ = CutSceneQueueManager.EarlyInstance;
			Assert.True(RunUntil(() => WindowQueueManager.Initialized && CutSceneQueueManager.Initialized));
			_ = MetaDailyChallengeManager.EarlyInstance;
			Assert.True(RunUntil(() => MetaDailyChallengeManager.Initialized), Log());
			return MetaDailyChallengeManager.Instance.Object;
		}

		/// <summary>
		/// Challenge lives are a resource of their own, apart from the main lives: there are 3 at
		/// activation and each started level takes one.
		/// </summary>
		static ResourceController ChallengeLives() { return MetaControllers.Instance.DChLives; }

		/// <summary>The HUD's challenge button: the challenge window on its next level; Play starts it.</summary>
		static CanvasScreenMatch3Gameplay PlayNextLevel(MetaDailyChallenge challenge)
		{
			// The window's context is the challenge's next level, and opening it moves the
			// challenge to On, for example from FirstActivation.
			var window = Open<MetaWindow_DailyChallenge>(challenge.GetNextChallengeLevel());
			Assert.Equal(MetaDailyChallenge.State.On, challenge.DailyChallengeState);
			window.GetComponentInChildren<Button>().onClick.Invoke();
			// InGameplay is only checked once the challenge window has closed after Play.
			Assert.True(RunUntil(() => window.state == Window.State.Closed));
			return InGameplay();
		}

		static void BackToTheMap()
		{
			// The summary opens after a result, and its only Button is the Continue button that
			// LevelPrefabs sets.
			var summary = WindowManager.Instance.GetOpenWindow<MetaWindow_Match3Summary>();
			Assert.True(RunUntil(() => summary.state == Window.State.Opened));
			summary.GetComponentInChildren<Button>().onClick.Invoke();
			StartOnMap();
		}

		[Fact]
		public void DailyChallenge_ActivatesWithItsTutorial_ItsLevelsAreWon_AndItsChestIsOpened()
		{
			var challenge = StartChallenge();
			// Unlocked from the start: its tutorial plays on the idle map.
			Assert.True(RunUntil(() => challenge.DailyChallengeState == MetaDailyChallenge.State.FirstActivation), Log());
			Assert.Equal(MetaQueueableCutScene.CutSceneState.Triggered, Find<MetaQueueableCutScene>("TutorialCutScene").State);
			Assert.True(challenge.Active);
			// A fresh challenge starts with 3 lives, and starting a level takes one before any
			// result, so the count is 3 here and 2 in gameplay.
			Assert.Equal(3, ChallengeLives().Count());
			Assert.Equal("Variant", challenge.CurrentVariant.name);

			var screen = PlayNextLevel(challenge);
			Assert.Equal(MetaLevelPathType.Challenge, screen.Match3Level.Path.PathType);
			Assert.Equal(2, ChallengeLives().Count());
			// One win sets CurrentLevelNumber to 1 and adds one DChPoint.
			screen.Win(8);
			Assert.Equal(1, challenge.CurrentLevelNumber);
			Assert.Equal(1, MetaControllers.Instance.DChPoints.Count());
			BackToTheMap();

			screen = PlayNextLevel(challenge);
			screen.Win(8);
			// With this data a second win completes the challenge, which moves it to Summary with
			// its chest to claim.
			Assert.True(challenge.Won);
			Assert.Equal(MetaDailyChallenge.State.Summary, challenge.DailyChallengeState);
			Assert.True(challenge.HasChallengePrizeToClaim);
			BackToTheMap();

			// Its end: the finished window opens the challenge's chest, whose prize is bought.
			int coins = MetaControllers.Instance.Coins.Count();
			var finished = Open<MetaWindow_DailyChallengeFinished>();
			var prize = WindowManager.Instance.GetOpenWindow<MetaWindow_RandomContentChestPrize>();
			Assert.NotNull(prize);
			Assert.True(RunUntil(() => prize.state == Window.State.Opened));
			// The challenge chest pays 100 coins once the prize window has opened.
			Assert.True(RunUntil(() => MetaControllers.Instance.Coins.Count() == coins + 100, 10));
			Assert.Equal(MetaRandomContentChest.State.Opened, challenge.ChallengeChest.ChestState);
			Assert.False(challenge.HasChallengePrizeToClaim);
		}
	

		static MetaDailyChallenge Activated()
		{
			var challenge = StartChallenge();
			Assert.True(RunUntil(() => challenge.Active));
			return challenge;
		}

		static void CloseAll()
		{
			// The loop reads the top window again after each close, so windows that open while
			// others close are also closed before it stops.
			for (var top = WindowManager.Instance.GetTopWindow(); top != null; top = WindowManager.Instance.GetTopWindow())
			{
				// Copies the loop variable so the RunUntil lambdas capture this window and not the
				// variable the loop reassigns.
				var window = top;
				Assert.True(RunUntil(() => window.state == Window.State.Opened));
				WindowManager.Instance.CloseWindow(window);
				Assert.True(RunUntil(() => window.state == Window.State.Closed));
				EngineLoop.RunFrames(2);
			}
		}

		/// <summary>
		/// Reads the private deadline field and casts its DateTimeSerialized to a DateTime.
		/// </summary>
		static DateTime Deadline(MetaDailyChallenge challenge) { return (DateTime)(AM.Utils.DateTimeSerialized)GetField(challenge, "m_currentChallengeTimeUp"); }

		[Fact]
		public void LosingSpendsAChallengeLife_AndTheLastOneEndsTheChallengeLost()
		{
			var challenge = Activated();
			// The loop runs for life 3 and life 2, so two losses leave 2 and then 1 lives while
			// the state stays On, and the loss after the loop takes the last life.
			for (int life = 3; life > 1; life--)
			{
				var screen = PlayNextLevel(challenge);
				screen.Lose();
				Assert.Equal(life - 1, ChallengeLives().Count());
				Assert.Equal(MetaDailyChallenge.State.On, challenge.DailyChallengeState);
				StartOnMap();
			}

			PlayNextLevel(challenge).Lose();
			Assert.Equal(0, ChallengeLives().Count());
			Assert.Equal(MetaDailyChallenge.State.Summary, challenge.DailyChallengeState);
			Assert.False(challenge.Won);
			Assert.False(challenge.HasChallengePrizeToClaim);

			// Lost: its end shows no chest and is handled.
			StartOnMap();
			Open<MetaWindow_DailyChallengeFinished>();
			EngineLoop.RunFrames(5);
			Assert.Null(WindowManager.Instance.GetOpenWindow<MetaWindow_RandomContentChestPrize>());
			Assert.Equal(MetaDailyChallenge.State.Off, challenge.DailyChallengeState);
		}

		[Fact]
		public void TheDeadlineEndsTheChallengeAndStartsTheNext_ButWaitsForALevelBeingPlayed()
		{
			var challenge = Activated();
			var variant = challenge.CurrentVariant;
			var deadline = Deadline(challenge);
			// The deadline falls at 04:00 on the next local day: a run at 15:00 on day D expects
			// 04:00 on D+1.
			Assert.Equal(DateTime.Now.Date.AddDays(1) + TimeSpan.FromHours(4), deadline);

			var screen = PlayNextLevel(challenge);
			// Moves the meta clock one minute past the deadline while a level is in gameplay, and
			// after 10 frames the challenge is still On.
			MetaTimeManager.Instance.cheatOffset = deadline - DateTime.Now + TimeSpan.FromMinutes(1);
			EngineLoop.RunFrames(10);
			Assert.Equal(MetaDailyChallenge.State.On, challenge.DailyChallengeState);

			// The loss lets the deadline apply, and the next challenge starts at Activation with
			// level 0, 3 lives and a later deadline.
			screen.Lose();
			Assert.True(challenge.Active);
			Assert.Equal(MetaDailyChallenge.State.Activation, challenge.DailyChallengeState);
			Assert.Equal(0, challenge.CurrentLevelNumber);
			Assert.Equal(3, ChallengeLives().Count());
			Assert.True(Deadline(challenge) > deadline);
		}

		[Fact]
		public void AWonChallengesUnopenedChest_HoldsTheNextChallengeBackUntilItIsOpened()
		{
			var challenge = Activated();
			for (int level = 0; level < 2; level++)
			{
				PlayNextLevel(challenge).Win(5);
				BackToTheMap();
			}
			Assert.True(challenge.HasChallengePrizeToClaim);

			// The deadline passes while a won chest is still unclaimed, so the challenge stays in
			// Summary.
			MetaTimeManager.Instance.cheatOffset = Deadline(challenge) - DateTime.Now + TimeSpan.FromMinutes(1);
			EngineLoop.RunFrames(10);
			Assert.Equal(MetaDailyChallenge.State.Summary, challenge.DailyChallengeState);

			int coins = MetaControllers.Instance.Coins.Count();
			Open<MetaWindow_DailyChallengeFinished>();
			// The finished window opens the chest, which pays 100 coins, and the next challenge
			// then activates with its chest Closed again.
			Assert.True(RunUntil(() => challenge.Active, 60), challenge.DailyChallengeState + " " + challenge.ChallengeChest.ChestState + Log());
			Assert.True(RunUntil(() => MetaControllers.Instance.Coins.Count() == coins + 100, 10));
			Assert.Equal(0, challenge.CurrentLevelNumber);
			Assert.Equal(MetaRandomContentChest.State.Closed, challenge.ChallengeChest.ChestState);
		}

		[Fact]
		public void ThreeWonLevels_FillTheStarChest_WhichTheChallengeWindowOpens()
		{
			var challenge = Activated();
			for (int level = 0; level < 2; level++)
			{
				PlayNextLevel(challenge).Win(5);
				BackToTheMap();
			}
			// Two wins do not fill the star chest.
			Assert.False(challenge.HasStarPrizeToClaim);
			MetaTimeManager.Instance.cheatOffset = Deadline(challenge) - DateTime.Now + TimeSpan.FromMinutes(1);
			EngineLoop.RunFrames(10);
			var finished = Open<MetaWindow_DailyChallengeFinished>();
			Assert.True(RunUntil(() => challenge.Active, 60), challenge.DailyChallengeState + " " + challenge.ChallengeChest.ChestState + Log());
			// Closes the windows left by the finished flow so that the challenge window can open
			// next.
			CloseAll();

			// The third won level across both challenges fills the star chest.
			PlayNextLevel(challenge).Win(5);
			Assert.True(challenge.HasStarPrizeToClaim);
			BackToTheMap();
			int coins = MetaControllers.Instance.Coins.Count();
			// Opening the challenge window with a star prize to claim opens the star chest, which
			// pays 1000 coins.
			Open<MetaWindow_DailyChallenge>(challenge.GetNextChallengeLevel());
			var star = WindowManager.Instance.GetOpenWindow<MetaWindow_RandomContentChestPrize>();
			Assert.NotNull(star);
			Assert.True(RunUntil(() => MetaControllers.Instance.Coins.Count() == coins + 1000, 30));
			Assert.Equal(MetaRandomContentChest.State.Opened, challenge.StarChest.ChestState);
		}
	}
}
