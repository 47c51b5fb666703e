/*
 * Each test builds a small level with the Match3Board helpers, starts a board, plays one swipe and
 * then checks orbs, overlays, underlays and task counts. Board5 supplies the shared layout,
 * MakeTheMatch plays its one move and All<T> gathers orbs of one type from every field. Cells and
 * level fields are set before Match3Board.Start, which builds the board from that data.
 * Assert.Same on a captured orb tells an orb that stayed in its field apart from one that was
 * removed and replaced. Positions are (x, y) with y 0 as the top row, as the eater leaving from
 * (3,0) shows.
 */
using System.Collections.Generic;
using System.Linq;
using M3_Utils.Modes;
using UnityEngine;
using Xunit;
using Direction = M3_Utils.Direction;

namespace Game.Tests
{
	/// <summary>
	/// The board's mechanics, each as its mode or component loads it from level data. Most boards here are the same 5x5
	/// with one move: (2,3) swiped down makes 0-0-0 in the bottom row, so the mechanic sits beside or in that match.
	/// </summary>
	public class Match3MechanicsTests : Match3Test
	{
		static M3_LevelData Board5(params string[] rows)
		{
			// With no rows given the default layout is used; the first argument is the move count,
			// which the iced test confirms by finding 19 moves left after one swipe.
			var data = Match3Board.Level(20, 6, rows.Length > 0 ? rows : new[] { "12312", "23123", "31231", "12013", "00123" });
			// Every Board5 level carries this 99-bird task; tests add their own tasks after it.
			Match3Board.Task(data, MetaMatch3TaskType.WakeUpBird, 99);
			return data;
		}

		/// <summary>
		/// The swap puts row 3's 0 at (2,4), giving 0-0-0 across x 0 to 2 of the bottom row.
		/// </summary>
		static void MakeTheMatch(M3_Board board) { board.Swipe(2, 3, Direction.Down); }

		static IEnumerable<T> All<T>(M3_Board board) where T : M3_Orb
		{
			// Empty fields give a null orb, which OfType drops along with orbs of other types.
			return board.GetFieldList().Select(f => f.Orb).OfType<T>();
		}

		[Fact]
		public void GrassLosesAStageToAMatchBesideItAndNeverMoves()
		{
			var data = Board5();
			// The thin grass at (0,3) and the thick one at (1,3) each sit right above a matched
			// orb.
			Match3Board.Cell(data, 0, 3).GrassStage = 1;
			Match3Board.Cell(data, 1, 3).GrassStage = 2;
			var grassTask = Match3Board.Task(data, MetaMatch3TaskType.DestroyGrass, 2);
			var board = Match3Board.Start(data);
			var thin = (M3_GrassOrb)board.Orb(0, 3);
			var thick = (M3_GrassOrb)board.Orb(1, 3);

			// Swiping a grass orb must leave it where it is.
			thick.InputSwap(Direction.Right);
			EngineLoop.RunFrames(10);
			Assert.Same(thick, board.Orb(1, 3));

			MakeTheMatch(board);

			// The thin grass loses its only stage and leaves the board, while the thick one stays
			// with Stage 0.
			Assert.Null(thin.Field);
			Assert.Same(thick, board.Orb(1, 3));
			Assert.Equal(0, thick.Stage);
			// Only the grass that left the board counts toward the task of 2.
			Assert.Equal(1, grassTask.FulfilledCount);
		}

		[Fact]
		public void CageLocksItsOrbUntilAHitBreaksIt()
		{
			// the caged 0 at (0,4) is in the match: the cage takes the hit, the orb stays and is free
			var data = Board5();
			Match3Board.Cell(data, 0, 4).CageStage = 1;
			var board = Match3Board.Start(data);
			var caged = board.Orb(0, 4);
			// The cage makes the orb non-interactable, so the swap attempt below leaves it in
			// place.
			Assert.False(caged.Interactable);
			caged.InputSwap(Direction.Up);
			EngineLoop.RunFrames(10);
			Assert.Same(caged, board.Orb(0, 4));

			MakeTheMatch(board);

			Assert.Same(caged, board.Orb(0, 4));
			// A null overlay means the cage is gone, after which the same orb can be swapped and
			// moved.
			Assert.Null(board.Field(0, 4).Overlay);
			Assert.True(caged.Interactable);
			Assert.True(caged.Moveable);
		}

		[Fact]
		public void BrokenCageLeavesGrassInPlace()
		{
			// a vertical line at (2,3) joins the match and clears column 2, breaking the cage on the grass at (2,1)
			var data = Board5();
			// The line sits on the 0 that the swipe moves to (2,4), so it fires as part of the
			// match.
			Match3Board.Special(data, 2, 3, M3_SpecialOrbType.Line_Vertical, 0);
			Match3Board.Cell(data, 2, 1).GrassStage = 2;
			Match3Board.Cell(data, 2, 1).CageStage = 1;
			var board = Match3Board.Start(data);
			var grass = board.Orb(2, 1);

			MakeTheMatch(board);

			Assert.Null(board.Field(2, 1).Overlay);
			Assert.Same(grass, board.Orb(2, 1));
			// The grass keeps its field and stays immovable once the cage over it is broken.
			Assert.False(grass.Moveable);
		}

		[Fact]
		public void IcedOrbCannotBeSwappedAndLosesItsIceToAMatch()
		{
			var data = Board5();
			Match3Board.Cell(data, 0, 4).IceStage = 1;
			var iceTask = Match3Board.Task(data, MetaMatch3TaskType.DestroyIce, 2);
			var board = Match3Board.Start(data);
			var iced = board.Orb(0, 4);
			Assert.NotNull(iced.Overlay);
			iced.InputSwap(Direction.Up);
			EngineLoop.RunFrames(10);
			// The blocked swap neither moves the orb nor spends a move.
			Assert.Same(iced, board.Orb(0, 4));

			MakeTheMatch(board);

			Assert.Same(iced, board.Orb(0, 4));
			Assert.Null(iced.Overlay);
			Assert.True(iced.Interactable);
			Assert.Equal(1, iceTask.FulfilledCount);
			// 20 moves less the one swipe; the refused swap on the ice did not count.
			Assert.Equal(19, board.MovesLeft);
		}

		[Fact]
		public void MatchedBirdWakesUpAndANewOneComesOnlyInItsColumn()
		{
			// Level is used directly so that the bird task below is the only WakeUpBird task.
			var data = Match3Board.Level(20, 6, "12312", "23123", "31231", "12013", "00123");
			Match3Board.Cell(data, 1, 4).Bird = true;
			data.m_birdsMaxCount = 1;
			// As with the other column lists in these tests, this entry of 2 pairs with x 1 in the
			// assertion below.
			data.m_birdsColumns = new List<int> { 2 };
			var birdTask = Match3Board.Task(data, MetaMatch3TaskType.WakeUpBird, 5);
			var board = Match3Board.Start(data);
			var bird = board.Orb(1, 4);
			// The bird at (1,4) is colour 0, so it is part of the bottom-row match.
			Assert.Equal(0, bird.Color);

			MakeTheMatch(board);

			Assert.Null(bird.Field);
			Assert.Equal(1, birdTask.FulfilledCount);
			var next = All<M3_BirdOrb>(board).Single();
			Assert.Equal(1, next.Field.BoardPosition.x);
		}

		[Fact]
		public void FedEaterClimbsAndFliesAwayFromTheTop()
		{
			var data = Board5();
			// The feather at (1,4) is in the match; the eater waits above it at (3,1).
			Match3Board.Cell(data, 1, 4).Feather = true;
			Match3Board.Cell(data, 3, 1).FeatherEater = true;
			data.m_feathersMaxCount = 1;
			data.m_feathersColumns = new List<int> { 5 };
			var feedTask = Match3Board.Task(data, MetaMatch3TaskType.FeedFeathers, 2);
			var board = Match3Board.Start(data);
			var eater = board.Orb(3, 1);

			MakeTheMatch(board);
			// The eater climbs over several frames, so the test waits up to 300 frames for it to
			// leave.
			EngineLoop.RunUntil(() => eater.Field == null, 300);

			Assert.Null(eater.Field);
			// Its last field is in the top row, the one it flies away from.
			Assert.Equal(new Vector2Int(3, 0), eater.PreviousField.BoardPosition);
			Assert.Equal(1, feedTask.FulfilledCount);
		}

		[Fact]
		public void CloudSpreadsOntoANeighbourAfterAMoveThatHitNoCloud()
		{
			// the cloud's only neighbour that is an ordinary orb off the spawning top row is (4,1)
			var data = Board5();
			// The cloud sits in the top-right corner, away from the match.
			Match3Board.Cell(data, 4, 0).CloudStage = 1;
			data.m_cloudsDefaultStage = 2;
			var cloudTask = Match3Board.Task(data, MetaMatch3TaskType.EvaporateCloud, 1);
			var board = Match3Board.Start(data);

			MakeTheMatch(board);

			var spread = Assert.IsType<M3_CloudOrb>(board.Orb(4, 1));
			Assert.Equal(1, spread.Stage);
			Assert.Equal(2, All<M3_CloudOrb>(board).Count());
			// Although the task asks for 1, its assigned count grows to 2 with the new cloud.
			Assert.Equal(2, cloudTask.AssignedCount);
		}

		[Fact]
		public void NoCloudSpreadsAfterAMoveThatHitOne()
		{
			var data = Board5();
			// This cloud at (0,3) is right above the matched (0,4), so the move hits it.
			Match3Board.Cell(data, 0, 3).CloudStage = 2;
			Match3Board.Cell(data, 4, 0).CloudStage = 1;
			data.m_cloudsDefaultStage = 1;
			var cloudTask = Match3Board.Task(data, MetaMatch3TaskType.EvaporateCloud, 2);
			var board = Match3Board.Start(data);
			var hit = (M3_CloudOrb)board.Orb(0, 3);

			MakeTheMatch(board);

			Assert.Equal(0, hit.Stage);
			// The hit cloud stays at Stage 0 and no new cloud appears, so the count stays at the
			// two placed ones.
			Assert.Equal(2, All<M3_CloudOrb>(board).Count());
			Assert.Equal(2, cloudTask.AssignedCount);
		}

		[Fact]
		public void MelonIsFoundWhenTheUnderlaysOverItAreGone()
		{
			// two melons asked for, only the 2x1 one fits the allowed fields: the goal shrinks to it
			var data = Board5();
			// The underlays cover exactly the three fields the match clears.
			for (int x = 0; x < 3; x++) Match3Board.Cell(data, x, 4).UnderlayStage = 1;
			Match3Board.Cell(data, 0, 4).PossibleMelons = new List<int> { 1 };
			Match3Board.Cell(data, 1, 4).PossibleMelons = new List<int> { 1 };
			data.m_melons = new List<Vector2Int> { new Vector2Int(2, 1), new Vector2Int(2, 2) };
			data.m_allowRotate = new List<bool> { false, false };
			var melonTask = Match3Board.Task(data, MetaMatch3TaskType.FindWatermelon, 2);
			var board = Match3Board.Start(data);
			// The goal of 2 is already cut to 1 when the board starts, before any move.
			Assert.Equal(1, melonTask.AssignedCount);
			Assert.Equal(0, melonTask.FulfilledCount);

			MakeTheMatch(board);

			Assert.All(Enumerable.Range(0, 3), x => Assert.Null(board.Field(x, 4).Underlay));
			Assert.Equal(1, melonTask.FulfilledCount);
		}

		[Fact]
		public void SandSpreadsOverAMatchThatTouchesIt()
		{
			var data = Board5();
			// Only the bottom-left field starts with sand, right next to the match.
			Match3Board.Cell(data, 0, 4).UnderlayStage = 3;
			var sandTask = Match3Board.Task(data, MetaMatch3TaskType.SpreadSand, 1);
			var board = Match3Board.Start(data);
			// 24 equals the board's 25 fields less the one that already has sand.
			Assert.Equal(24, sandTask.AssignedCount);

			MakeTheMatch(board);

			Assert.All(Enumerable.Range(0, 3), x => Assert.IsType<M3_SandUnderlay>(board.Field(x, 4).Underlay));
			// The sand stops at the matched fields; (3,4) stays bare.
			Assert.Null(board.Field(3, 4).Underlay);
			// The two newly sanded fields are (1,4) and (2,4).
			Assert.Equal(2, sandTask.FulfilledCount);
		}

		/// <summary>A squid above the match, entering in the first column and leaving through the second.</summary>
		static M3_LevelData SquidLevel()
		{
			var data = Board5();
			// The squid sits above the matched (1,4), so the match drops it into the bottom row of
			// its exit column.
			Match3Board.Cell(data, 1, 3).Squid = true;
			data.m_maxDescendingOrbs = 1;
			data.m_specialSpotsTopLine = new List<int> { 1 };
			data.m_specialSpotsBottomLine = new List<int> { 2 };
			return data;
		}

		[Fact]
		public void SquidDescendsToTheExitAndANewOneEnters()
		{
			var data = SquidLevel();
			var squidTask = Match3Board.Task(data, MetaMatch3TaskType.DescendSquid, 2);
			var board = Match3Board.Start(data);
			var squid = board.Orb(1, 3);

			MakeTheMatch(board);

			Assert.Null(squid.Field);
			Assert.Equal(1, squidTask.FulfilledCount);
			var next = All<M3_SquidOrb>(board).Single();
			// The replacement enters at x 0, the entry column.
			Assert.Equal(0, next.Field.BoardPosition.x);
		}

		[Fact]
		public void SquidAI_ScoresASwapTakingTheSquidOffItsWayToTheExitBelowZero()
		{
			var board = Match3Board.Start(SquidLevel());

			// The swap moves the squid from x 1, its exit column, to x 0.
			var aside = new M3_Swap(board.Field(1, 3), board.Field(0, 3));

			Assert.True(new M3_SquidAI().EvalSwap(aside, new List<M3_Match>()) < 0);
		}

		[Fact]
		public void LicoriceBesideAMatchIsDestroyedAndMoreFallsInItsColumn()
		{
			var data = Board5();
			// The licorice at (1,3) is right above the matched (1,4).
			Match3Board.Cell(data, 1, 3).LicoriceStage = 1;
			data.m_licoriceMaxCount = 1;
			data.m_licoriceStartStage = 2;
			data.m_licoriceColumns = new List<int> { 1 };
			// A fall probability of 1 makes the new licorice certain to appear.
			data.m_licoriceFallProbability = 1f;
			// The task type is used as it stands for licorice.
			var licoriceTask = Match3Board.Task(data, MetaMatch3TaskType.DestroyCoconut, 3);
			var board = Match3Board.Start(data);
			var licorice = board.Orb(1, 3);

			MakeTheMatch(board);

			Assert.Null(licorice.Field);
			Assert.Equal(1, licoriceTask.FulfilledCount);
			var next = (M3_LicoriceOrb)All<M3_LicoriceOrb>(board).Single();
			Assert.Equal(0, next.Field.BoardPosition.x);
			Assert.Equal(1, next.Stage);
		}

		[Fact]
		public void SpawnerHitEnoughTimesPaintsItsColourAndRearms()
		{
			// the line (colour 0) at (1,4) goes with the match and hits the spawner at (1,1) up its column
			var data = Board5();
			Match3Board.Special(data, 1, 4, M3_SpecialOrbType.Line_Vertical, 0);
			Match3Board.Cell(data, 1, 1).SpawnerStage = 1;
			// The spawner waits one hit from painting, with colour 5, three orbs at a time.
			Match3Board.Cell(data, 1, 1).SpawnerColor = 5;
			data.m_spawnerSpawnCount = 3;
			var board = Match3Board.Start(data);
			var spawner = (M3_SpawnerOrb)board.Orb(1, 1);
			var painted = new List<M3_Orb>();
			M3_EventSystem.OnOrbConverted += painted.Add;

			MakeTheMatch(board);

			// Three conversions match m_spawnerSpawnCount, each to the spawner's colour.
			Assert.Equal(3, painted.Count);
			Assert.All(painted, o => Assert.Equal(5, o.Color));
			Assert.Same(spawner, board.Orb(1, 1));
			// The spawner stays in its field with Stage 0.
			Assert.Equal(0, spawner.Stage);
		}

		[Fact]
		public void RabbitRunsToGrassNearbyOrIsCaught()
		{
			// the match takes the grass of both rabbits: the one at (1,3) runs up to the grass at (1,2), the one at (0,3)
			// has no grass to run to and is caught
			var data = Board5();
			Match3Board.Cell(data, 1, 2).RabbitGrassStage = 3;
			Match3Board.Cell(data, 1, 3).RabbitGrassStage = 1;
			Match3Board.Cell(data, 1, 3).Rabbit = true;
			Match3Board.Cell(data, 0, 3).RabbitGrassStage = 1;
			Match3Board.Cell(data, 0, 3).Rabbit = true;
			var rabbitTask = Match3Board.Task(data, MetaMatch3TaskType.CatchRabbit, 2);
			var board = Match3Board.Start(data);
			var mode = board.GetMode<M3_RabbitMode>();
			// The runner is captured before the move so that it can be found again after it has
			// moved.
			var runner = (M3_RabbitUnderlay)board.Field(1, 3).Underlay;

			MakeTheMatch(board);
			// The test waits for the catch and for the mode to go idle before checking the
			// rabbits.
			EngineLoop.RunUntil(() => rabbitTask.FulfilledCount > 0 && !mode.Busy, 300);

			Assert.Equal(1, rabbitTask.FulfilledCount);
			Assert.Same(runner, mode.Rabbits.Single());
			Assert.Equal(new Vector2Int(1, 2), runner.Field.BoardPosition);
		}

		[Fact]
		public void OrbsReachTheirFieldsThroughTeleportsAndPipes()
		{
			// column 0 feeds the empty column 2 through a teleport at its bottom; column 3 falls through a pipe at (3,1)
			var data = Match3Board.Level(20, 6, "0##3", "1#oS", "2#oo");
			// 1 * 4 + 2 reads as row 1 times the board width of 4, plus x 2, the field (2,1) that
			// is the first of the fed fields.
			Match3Board.Cell(data, 0, 2).TeleportIndex = 1 * 4 + 2;
			Match3Board.Task(data, MetaMatch3TaskType.WakeUpBird, 99);
			// With ready: false the test watches the board fill rather than starting from a
			// settled one.
			var board = Match3Board.Start(data, ready: false);
			var fed = new[] { board.Field(2, 1), board.Field(2, 2), board.Field(3, 2) };

			// The test waits up to 120 frames for an idle orb in each fed field.
			Assert.True(EngineLoop.RunUntil(() => fed.All(f => f.Orb != null && !f.Orb.Busy), 120));

			// Colors is indexed [y][x].
			var colors = board.Colors();
			Assert.Equal('2', colors[2][2]);
			Assert.Equal('1', colors[1][2]);
			Assert.Equal('3', colors[2][3]);
			// The field at (3,1) holds no coloured orb.
			Assert.Equal('-', colors[1][3]);
			// These fields refill from spawns, so only the colour range is checked.
			Assert.All(new[] { colors[0][0], colors[1][0], colors[2][0], colors[0][3] }, c => Assert.InRange(c, '0', '5'));
		}
	}
}
