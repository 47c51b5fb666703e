using System.Collections.Generic;
using System.Linq;
using AM;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The board prefab with its AI: the board as Match3Board assembles it, with the AI, the hint and the autoplayer on a
	/// child, as the drivers that instantiate a board and then wait for M3_AutoPlay (ExperimentRunner, M3_Match3DebugPlay,
	/// the editor's playtest) find them.
	/// </summary>
	public static class Match3ToolsBoard
	{
		public static GameObject Prefab()
		{
			var prefab = Match3Board.BoardPrefab();
			if (prefab.GetComponentInChildren<M3_AI>(true) == null)
			{
				var ai = new GameObject("AI");
				ai.transform.SetParent(prefab.transform, false);
				ai.AddComponent<M3_AI>();
				ai.AddComponent<M3_Hint>();
				ai.AddComponent<M3_AutoPlay>();
			}
			return prefab;
		}

		public static M3_Board Start(M3_LevelData data, int seed = 7)
		{
			Prefab();
			return Match3Board.Start(data, seed);
		}

		/// <summary>The fields of a swap as board positions, in reading order.</summary>
		public static Vector2Int[] Positions(M3_Swap swap)
		{
			return swap.Fields.Select(f => f.BoardPosition).OrderBy(p => p.y).ThenBy(p => p.x).ToArray();
		}
	}

	/// <summary>The AI's choice of swaps, the idle hint that shows one, and the autoplayer that plays a level on the AI's choices.</summary>
	public class Match3ToolsAiTests : EngineTest
	{
		static Vector2Int P(int x, int y) { return new Vector2Int(x, y); }

		[Fact]
		public void AutoPlayPlaysALevelToItsEnd()
		{
			var data = Match3Board.Level(12, 4, "......", "......", "......", "......", "......", "......");
			Match3Board.Task(data, MetaMatch3TaskType.CollectColor1, 20);
			var board = Match3ToolsBoard.Start(data, seed: 5);
			var finished = new List<bool>();
			int moves = 0;
			M3_EventSystem.OnGameFinished += (win, cascade) => finished.Add(win);
			M3_EventSystem.OnUserPerformedMove += left => moves++;

			M3_AutoPlay.Instance.Activate();
			Assert.True(RunUntil(() => finished.Count > 0, 3000));
			EngineLoop.RunFrames(60);

			Assert.Equal(new[] { true }, finished);
			Assert.True(data.m_task1.Fulfilled);
			Assert.InRange(moves, 1, 12);
			Assert.Equal(12 - moves, board.MovesLeft);
			Assert.Equal(0, EngineLoop.ExceptionCount);
		}

		/// <summary>
		/// Two boards: one where a swap lines up five (a colour bomb) against plain threes, one of them of the goal's colour;
		/// one with only two plain threes, the goal's higher up (where the AI's row bonus would favour the other).
		/// </summary>
		[Fact]
		public void BestSwapTakesTheBiggestShapeThenTheGoalColour_AndLeavesTheBoardAsItWas()
		{
			string[] five = { "20110", "13234", "40411", "43214", "22422" };
			var data = Match3Board.Level(20, 5, five);
			Match3Board.Task(data, MetaMatch3TaskType.CollectColor2, 10);
			var board = Match3ToolsBoard.Start(data);
			Assert.Equal(4, board.GetValidSwaps(false).Count);

			Assert.Equal(new[] { P(2, 3), P(2, 4) }, Match3ToolsBoard.Positions(M3_AI.Instance.GetBestSwap()));
			Assert.Equal(five, board.Colors());

			Object.DestroyImmediate(board.gameObject);
			string[] threes = { "34400", "11323", "42141", "34321", "10030" };
			data = Match3Board.Level(20, 5, threes);
			Match3Board.Task(data, MetaMatch3TaskType.CollectColor2, 10);
			board = Match3ToolsBoard.Start(data);
			Assert.Equal(2, board.GetValidSwaps(false).Count);

			Assert.Equal(new[] { P(2, 1), P(2, 2) }, Match3ToolsBoard.Positions(M3_AI.Instance.GetBestSwap()));
			Assert.Equal(threes, board.Colors());
		}

		/// <summary>The board has one valid swap: after three quiet seconds the hint shows it with copies of its two orbs; any input ends it.</summary>
		[Fact]
		public void IdleHintShowsTheValidSwapUntilAnyInput()
		{
			string[] rows = { "02414", "40224", "11303", "44213", "04302" };
			var data = Match3Board.Level(20, 5, rows);
			Match3Board.Task(data, MetaMatch3TaskType.CollectColor1, 10);
			var board = Match3ToolsBoard.Start(data);
			var orbs = new[] { board.Orb(1, 0), board.Orb(1, 1) };
			Assert.Single(board.GetValidSwaps(false));
			var hint = M3_Hint.Instance;
			int views = Object.FindObjectsOfType<M3_OrbView>().Length;

			EngineLoop.RunFrames(60);
			Assert.False(hint.InProgress);
			Assert.True(RunUntil(() => hint.InProgress, 60));
			Assert.All(orbs, o => Assert.False(o.View.gameObject.activeSelf));
			Assert.Equal(views, Object.FindObjectsOfType<M3_OrbView>().Length);

			board.EventSystem.InvokeOnAnyInput();
			EngineLoop.RunFrames(2);

			Assert.False(hint.InProgress);
			Assert.All(orbs, o => Assert.True(o.View.gameObject.activeSelf));
			Assert.Equal(views, Object.FindObjectsOfType<M3_OrbView>().Length);
			Assert.Equal(rows, board.Colors());
			Assert.Equal(0, EngineLoop.ExceptionCount);
		}
	}
}
