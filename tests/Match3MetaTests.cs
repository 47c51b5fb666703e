using System.Linq;
using AM.WindowSystem;
using LandaBex;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Direction = M3_Utils.Direction;

namespace Game.Tests
{
	/// <summary>
	/// A level played on the board from the map, as the game joins them: the explore window's MetaMatch3Level.Explore
	/// switches to the gameplay scene with its Match3LevelContext, the board there (the board prefab) plays the level
	/// and ends it through MetaEndGame. The level is the shipped first level, with board data the test builds.
	/// </summary>
	public class Match3MetaTests : MetaFeaturesTest
	{
		public Match3MetaTests()
		{
			SceneManager.SetSceneBuilder("Gameplay", () => Object.Instantiate(Match3Board.BoardPrefab()));
		}

		/// <summary>The swipe of (2,4) up matches three of colour 0 (CollectColor1).</summary>
		static M3_Board PlayFromTheMap(MetaMatch3Level level, int moves, int color1Task)
		{
			var data = Match3Board.Level(moves, 4, "12312", "23123", "13321", "12031", "00123");
			Match3Board.Task(data, MetaMatch3TaskType.CollectColor1, color1Task);
			level.m_levelData = data;
			SeedController.SetUnconditionalSeed(7);
			OpenLevel(level);
			Assert.True(RunUntil(() => M3_Board.Instance != null && M3_Board.Instance.Level == level && SceneLoader.Instance.InGameplay && !SceneLoader.Instance.IsLoading), Log());
			var board = M3_Board.Instance;
			board.EventSystem.InvokeLevelTaskWindowClosed();
			Assert.True(RunUntil(() => board.ReadyToPlay));
			return board;
		}

		[Fact]
		public void LevelWonOnTheBoardIsPaidAndSummed()
		{
			LevelPrefabs();
			StartOnMap();
			var level = MetaLevelPath.MainPath.CurrLevel;
			var controllers = MetaControllers.Instance;
			int coins = controllers.Coins.Count();
			int flames = controllers.Flames.Count();
			var board = PlayFromTheMap(level, 5, 3);

			board.Swipe(2, 4, Direction.Up);

			Assert.True(M3_Board.HasGameEnded);
			Assert.True(level.Finished);
			Assert.Equal(coins + level.Path.CoinsReward, controllers.Coins.Count());
			Assert.Equal(flames + level.Path.m_flamesReward, controllers.Flames.Count());
			Assert.NotNull(WindowManager.Instance.GetOpenWindow<MetaWindow_Match3Summary>());
			Assert.Equal(0, EngineLoop.ExceptionCount);
		}

		[Fact]
		public void LevelLostOnTheBoardOffersMoreMoves()
		{
			LevelPrefabs();
			StartOnMap();
			var level = MetaLevelPath.MainPath.CurrLevel;
			var board = PlayFromTheMap(level, 1, 30);

			board.Swipe(2, 4, Direction.Up);

			Assert.True(M3_Board.HasGameEnded);
			Assert.False(level.Finished);
			Assert.NotNull(WindowManager.Instance.GetOpenWindow<MetaWindow_LevelOutOfMoves>());
			Assert.Equal(0, EngineLoop.ExceptionCount);
		}
	}
}
