/*
 * Special orbs made from match shapes are checked, as is what each does when hit or swapped with
 * another. Each test builds level data with Match3Board.Level or Match3Board.Plain and places
 * specials with Match3Board.Special. It then starts a board, takes a watch, makes one swipe and
 * compares the positions each special aimed at, and the orbs destroyed, against rectangles built
 * with Match3Board.Area. Area gives every position between two corners inclusive, so a special's
 * own field is removed from it where it is not aimed at. Endless is applied before any other task,
 * so an extra task added by a test lands in m_task2.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Direction = M3_Utils.Direction;

namespace Game.Tests
{
	/// <summary>Special orbs made from match shapes, what each does when hit, and what two of them do when swapped together.</summary>
	public class Match3SpecialOrbsTests : Match3Test
	{
		/// <summary>Level data with a task that no play here fulfils, so the level goes on.</summary>
		static M3_LevelData Endless(M3_LevelData data)
		{
			// A count of 99 is far beyond what one swipe here collects, so the board is still
			// running when the asserts read MovesLeft and the watch.
			Match3Board.Task(data, MetaMatch3TaskType.WakeUpBird, 99);
			return data;
		}

		/// <summary>
		/// Rows are five row strings joined by '|', top row first, and (x, y, dir) is the swipe. In
		/// the first case, (2,3) Down swaps row 3's 0 with row 4's 1, turning row 4 from 00102 into
		/// 00002: four 0s in a row. The five-in-a-row case turns 00100 into 00000 the same way.
		/// </summary>
		[Theory]
		// four in a row: a horizontal four gives a vertical line
		[InlineData("12312|23123|31231|12013|00102", 2, 3, Direction.Down, M3_SpecialOrbType.Line_Vertical)]
		// four in a column gives a horizontal line
		[InlineData("12312|03123|01231|10312|02123", 1, 3, Direction.Left, M3_SpecialOrbType.Line_Horizontal)]
		// L
		[InlineData("12312|23123|31031|12023|00102", 3, 4, Direction.Left, M3_SpecialOrbType.Bomb)]
		// square
		[InlineData("12312|23123|31231|01013|00213", 2, 3, Direction.Left, M3_SpecialOrbType.Fish)]
		// five in a row
		[InlineData("12312|23123|31231|12013|00100", 2, 3, Direction.Down, M3_SpecialOrbType.ColorBomb)]
		public void MatchShapesMakeTheirSpecialOrbs(string rows, int x, int y, Direction dir, M3_SpecialOrbType expected)
		{
			// With 20 moves, the later check of 19 shows the swipe cost exactly one.
			var board = Match3Board.Start(Endless(Match3Board.Level(20, 6, rows.Split('|'))));
			// Taken before the swipe so that it records what the swipe makes.
			var made = board.WatchMadeSpecials();

			board.Swipe(x, y, dir);

			// Only the first special made is checked; cascades after it are ignored.
			var special = made.First();
			Assert.Equal(expected, special.Type);
			// A colour bomb carries no colour; every other shape here is made from colour 0, the
			// colour the swipe matches.
			Assert.Equal(expected == M3_SpecialOrbType.ColorBomb ? M3_Orb.NoneColor : 0, special.Color);
			// Only line orbs have an orientation, so the check runs only when the special is one.
			if (special is M3_LineOrb line) Assert.Equal(expected == M3_SpecialOrbType.Line_Vertical, line.Vertical);
			Assert.Equal(19, board.MovesLeft);
		}

		[Fact]
		public void MatchedLineOrbClearsItsColumn()
		{
			// Swiping the line (colour 0) at (2,3) down moves it to (2,4) and completes 000 in the
			// bottom row.
			var data = Endless(Match3Board.Level(20, 6, "12312", "23123", "31231", "12013", "00123"));
			Match3Board.Special(data, 2, 3, M3_SpecialOrbType.Line_Vertical, 0);
			var board = Match3Board.Start(data);
			var line = board.Orb(2, 3);
			var watch = board.Watch();

			board.Swipe(2, 3, Direction.Down);

			// The column above the line's new field (2,4), rows 0 to 3, is aimed at; the line's
			// own field is not.
			Assert.Equal(Match3Board.Area(2, 0, 2, 3), watch.TargetedAt(line));
			Assert.All(watch.Targeted, t => Assert.True(watch.WasDestroyed(t.Orb)));
		}

		[Fact]
		public void BombBlastsAroundItselfTwiceThenGoes()
		{
			// the bomb (colour 0) at (3,4) swipes left into 0-0 and blasts once now, once when the board is done
			var data = Endless(Match3Board.Level(20, 6, "12312", "23123", "31231", "12312", "00101"));
			// Its new field (2,4) is on the bottom row, so the blast ring is clipped to rows 3 and
			// 4.
			Match3Board.Special(data, 3, 4, M3_SpecialOrbType.Bomb, 0);
			var board = Match3Board.Start(data);
			var bomb = board.Orb(3, 4);
			var watch = board.Watch();

			board.Swipe(3, 4, Direction.Left);

			var ring = Match3Board.Area(1, 3, 3, 4);
			ring.Remove(new Vector2Int(2, 4));
			Assert.Equal(ring, watch.TargetedAt(bomb));
			// Each ring position is aimed at exactly twice by the bomb, once per blast.
			foreach (var at in ring) Assert.Equal(2, watch.Targeted.Count(t => t.At == at && t.By == bomb));
			Assert.Single(watch.Destroyed, d => d.Key == bomb);
			// After its second blast the bomb no longer sits on any field.
			Assert.Null(bomb.Field);
		}

		[Fact]
		public void FishFliesToTheTargetOfHighestPriority()
		{
			// the fish (colour 0) joins 0-0; grass in the far corner outranks every plain orb
			var data = Endless(Match3Board.Level(20, 6, "12312", "23123", "31231", "12312", "00123"));
			// The fish replaces the 3 at (2,3); swiping it down onto the bottom row's 1 makes 000.
			Match3Board.Special(data, 2, 3, M3_SpecialOrbType.Fish, 0);
			Match3Board.Cell(data, 4, 0).GrassStage = 1;
			Match3Board.Cell(data, 4, 0).OrbColor = -1;
			// Endless has already set the first task, so this grass task becomes m_task2.
			Match3Board.Task(data, MetaMatch3TaskType.DestroyGrass, 1);
			var board = Match3Board.Start(data);
			var grass = board.Orb(4, 0);
			var fish = board.Orb(2, 3);
			var watch = board.Watch();

			board.Swipe(2, 3, Direction.Down);

			// The fish aims only at the grass cell, skipping every plain orb.
			Assert.Equal(new[] { new Vector2Int(4, 0) }, watch.TargetedAt(fish));
			Assert.True(watch.WasDestroyed(grass));
			Assert.Equal(1, data.m_task2.FulfilledCount);
		}

		[Fact]
		public void ColorBombSwappedWithAnOrbClearsThatColour()
		{
			// Plain's colours are not fixed by the test, so the partner's colour is read from the
			// started board.
			var data = Endless(Match3Board.Plain(20, 5, 5));
			Match3Board.Special(data, 2, 2, M3_SpecialOrbType.ColorBomb, 0);
			var board = Match3Board.Start(data);
			var bomb = board.Orb(2, 2);
			var partnerColor = board.Orb(1, 2).Color;
			// Collected before the swipe; the list includes the partner itself at (1,2).
			var ones = board.GetFieldList().Where(f => f.Orb.Color == partnerColor).Select(f => f.Orb).ToList();
			var watch = board.Watch();

			board.Swipe(2, 2, Direction.Left);

			// The bomb aims once at each orb of that colour, no more.
			Assert.Equal(ones.Count, watch.Targeted.Count(t => t.By == bomb));
			Assert.All(ones, o => Assert.Contains(watch.Targeted, t => t.Orb == o && t.By == bomb));
			Assert.All(ones, o => Assert.True(watch.WasDestroyed(o)));
			Assert.True(watch.WasDestroyed(bomb));
			// Swapping a special with its neighbour spends one move even without a plain match.
			Assert.Equal(19, board.MovesLeft);
		}

		[Fact]
		public void TwoLinesClearTheRowAndColumnOfTheMovedOne()
		{
			var data = Endless(Match3Board.Plain(20, 5, 5));
			Match3Board.Special(data, 1, 2, M3_SpecialOrbType.Line_Vertical, 0);
			Match3Board.Special(data, 2, 2, M3_SpecialOrbType.Line_Horizontal, 1);
			var board = Match3Board.Start(data);
			var moved = board.Orb(1, 2);
			var watch = board.Watch();

			// After the swap the moved line sits at (2,2), so the cross is row 2 and column 2.
			board.Swipe(1, 2, Direction.Right);

			var cross = Match3Board.Area(0, 2, 4, 2);
			cross.UnionWith(Match3Board.Area(2, 0, 2, 4));
			// Neither special's starting field is aimed at.
			cross.Remove(new Vector2Int(2, 2));
			cross.Remove(new Vector2Int(1, 2));
			Assert.Equal(cross, watch.TargetedAt(moved));
			Assert.Equal(19, board.MovesLeft);
		}

		[Fact]
		public void LineAndBombClearThreeRowsThenThreeColumns()
		{
			// The line moves right onto the bomb at (2,2), and the two combine.
			var data = Endless(Match3Board.Plain(20, 5, 5));
			Match3Board.Special(data, 1, 2, M3_SpecialOrbType.Line_Vertical, 0);
			Match3Board.Special(data, 2, 2, M3_SpecialOrbType.Bomb, 1);
			var board = Match3Board.Start(data);
			var line = board.Orb(1, 2);
			var watch = board.Watch();

			board.Swipe(1, 2, Direction.Right);

			// three rows through the line's field now (less the two specials), three columns 2 s later
			var rows = Match3Board.Area(0, 1, 4, 3);
			var columns = Match3Board.Area(1, 0, 3, 4);
			var aimed = watch.Targeted.Where(t => t.By == line).ToList();
			// The first-phase targets are those taken while each target falls in rows 1 to 3.
			var firstRows = aimed.TakeWhile(t => rows.Contains(t.At)).Select(t => t.At).ToHashSet();
			// The two specials' fields are not aimed at, so they are removed before the
			// comparison.
			rows.ExceptWith(new[] { new Vector2Int(1, 2), new Vector2Int(2, 2) });
			Assert.Equal(rows, firstRows);
			// Every later target falls within columns 1 to 3.
			Assert.All(aimed.Skip(firstRows.Count), t => Assert.Contains(t.At, columns));
			Assert.Subset(columns, aimed.Skip(firstRows.Count).Select(t => t.At).ToHashSet());
			// The second phase reaches at least as far as the top row in column 2.
			Assert.Contains(new Vector2Int(2, 0), aimed.Skip(firstRows.Count).Select(t => t.At));
		}

		[Fact]
		public void TwoBombsBlastTheDoubleArea()
		{
			// A 7-wide board lets the double blast spread without hitting the side edges.
			var data = Endless(Match3Board.Plain(20, 7, 7));
			Match3Board.Special(data, 2, 6, M3_SpecialOrbType.Bomb, 0);
			Match3Board.Special(data, 3, 6, M3_SpecialOrbType.Bomb, 1);
			var board = Match3Board.Start(data);
			var bombs = new[] { board.Orb(2, 6), board.Orb(3, 6) };
			var watch = board.Watch();

			board.Swipe(2, 6, Direction.Right);

			// The radius-two square around the moved bomb's new field (3,6) spans x 1 to 5 and y 4
			// to 8. The bottom row clips it to y 6.
			var movedBombArea = Match3Board.Area(1, 4, 5, 6);
			movedBombArea.Remove(new Vector2Int(3, 6));
			Assert.Superset(movedBombArea, watch.TargetedAt(bombs));
			// Targets stay within x 0 to 5 and rows 4 to 6.
			Assert.Subset(Match3Board.Area(0, 4, 5, 6), watch.TargetedAt(bombs));
		}

		[Fact]
		public void ColorBombTurnsTheLinesColourIntoSuchLines()
		{
			var data = Endless(Match3Board.Plain(20, 5, 5));
			Match3Board.Special(data, 1, 2, M3_SpecialOrbType.ColorBomb, 0);
			Match3Board.Special(data, 2, 2, M3_SpecialOrbType.Line_Vertical, 1);
			var board = Match3Board.Start(data);
			// Only ordinary orbs of the line's colour 1 are counted; specials of that colour are
			// left out.
			var ones = board.GetFieldList().Where(f => f.Orb.Color == 1 && f.Orb.OrdinaryOrb).Select(f => f.Orb).ToList();
			var converted = new List<M3_Orb>();
			M3_EventSystem.OnOrbConverted += converted.Add;
			var watch = board.Watch();

			board.Swipe(1, 2, Direction.Right);

			// Each such orb is converted exactly once.
			Assert.Equal(ones.Count, converted.Count);
			Assert.All(converted, o => Assert.True(o is M3_LineOrb line && line.Vertical && line.Color == 1));
			Assert.All(converted, o => Assert.True(watch.WasDestroyed(o)));
		}

		[Fact]
		public void TwoColorBombsHitTheWholeBoard()
		{
			var data = Endless(Match3Board.Plain(20, 5, 5));
			Match3Board.Special(data, 1, 2, M3_SpecialOrbType.ColorBomb, 0);
			Match3Board.Special(data, 2, 2, M3_SpecialOrbType.ColorBomb, 0);
			var board = Match3Board.Start(data);
			// Every field's orb is captured before the swipe, for comparison afterwards.
			var orbs = board.GetFieldList().Select(f => f.Orb).ToList();
			var watch = board.Watch();

			board.Swipe(1, 2, Direction.Right);

			Assert.All(orbs, o => Assert.True(watch.WasDestroyed(o)));
		}

		[Fact]
		public void FishCarriesTheBombToItsTarget()
		{
			var data = Endless(Match3Board.Plain(20, 7, 7));
			Match3Board.Special(data, 1, 6, M3_SpecialOrbType.Fish, 0);
			Match3Board.Special(data, 2, 6, M3_SpecialOrbType.Bomb, 1);
			// The grass target at (5,1) is away from the swap on the bottom row.
			Match3Board.Cell(data, 5, 1).GrassStage = 2;
			Match3Board.Cell(data, 5, 1).OrbColor = -1;
			var board = Match3Board.Start(data);
			var pair = new[] { board.Orb(1, 6), board.Orb(2, 6) };
			var watch = board.Watch();

			board.Swipe(1, 6, Direction.Right);

			// The 3x3 square centred on the grass cell (5,1), its centre included, is aimed at:
			// the bomb's blast delivered where the fish flies.
			Assert.Equal(Match3Board.Area(4, 0, 6, 2), watch.TargetedAt(pair));
		}
	}
}
