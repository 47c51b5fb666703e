using System.Collections.Generic;
using AM.WindowSystem;
using LandaBex;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Direction = M3_Utils.Direction;

namespace Game.Tests
{
	/// <summary>
	/// A daily-challenge level played on the board (the board prefab in the gameplay scene, as in Match3MetaTests) and
	/// lost on its last challenge life: giving up in the out-of-moves window goes back to the map.
	/// </summary>
	public class Match3ChallengeLossTests : MetaFeaturesTest
	{
		public Match3ChallengeLossTests()
		{
			SceneManager.SetSceneBuilder("Gameplay", () => Object.Instantiate(Match3Board.BoardPrefab()));
		}

		[Fact]
		public void ChallengeLevelLostOnTheLastLife_GivingUpSwitchesToTheMap_WithoutARestartWindow()
		{
			LevelPrefabs();
			var challengeWindow = WindowPrefab<MetaWindow_DailyChallenge>();
			SetField(challengeWindow.AddComponent<MetaWindow_DailyChallenge>(), "m_exploreButton", Part<Button>(challengeWindow, "Play"));
			StartOnMap();
			_ = WindowQueueManager.EarlyInstance;
			_ = CutSceneQueueManager.EarlyInstance;
			Assert.True(RunUntil(() => WindowQueueManager.Initialized && CutSceneQueueManager.Initialized));
			_ = MetaDailyChallengeManager.EarlyInstance;
			Assert.True(RunUntil(() => MetaDailyChallengeManager.Initialized), Log());
			var challenge = MetaDailyChallengeManager.Instance.Object;
			Assert.True(RunUntil(() => challenge.Active));
			// One challenge life left: starting the level spends it.
			var lives = MetaControllers.Instance.DChLives;
			lives.Take(lives.Count() - 1);

			// The level's board: the swipe of (2,4) up matches three of colour 0, far from its task, on its only move.
			var level = challenge.GetNextChallengeLevel();
			var data = Match3Board.Level(1, 4, "12312", "23123", "13321", "12031", "00123");
			Match3Board.Task(data, MetaMatch3TaskType.CollectColor1, 30);
			level.m_levelData = data;
			SeedController.SetUnconditionalSeed(7);
			OpenLevel(level);
			Assert.True(RunUntil(() => M3_Board.Instance != null && M3_Board.Instance.Level == level && SceneLoader.Instance.InGameplay && !SceneLoader.Instance.IsLoading), Log());
			var board = M3_Board.Instance;
			board.EventSystem.InvokeLevelTaskWindowClosed();
			Assert.True(RunUntil(() => board.ReadyToPlay));
			Assert.Equal(MetaLevelPathType.Challenge, level.Path.PathType);
			Assert.Equal(0, lives.Count());

			board.Swipe(2, 4, Direction.Up);
			MetaWindow_LevelOutOfMoves outOfMoves = null;
			Assert.True(RunUntil(() => (outOfMoves = WindowManager.Instance.GetOpenWindow<MetaWindow_LevelOutOfMoves>()) != null && outOfMoves.state == Window.State.Opened), Log());
			var opened = new List<Window>();
			WindowManager.Instance.WindowOpening += opened.Add;

			outOfMoves.GiveUp();

			Assert.True(RunUntil(() => SceneLoader.Instance.InMeta && !SceneLoader.Instance.IsLoading), Log());
			EngineLoop.RunFrames(10);
			Assert.True(challenge.NoMoreLives);
			Assert.DoesNotContain(opened, w => w is MetaWindow_LevelRestart || w is MetaWindow_SuggestBooster);
			Assert.Null(WindowManager.Instance.GetOpenWindow<MetaWindow_LevelRestart>());
			Assert.Equal(0, EngineLoop.ExceptionCount);
		}
	}
}
