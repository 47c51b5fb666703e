using System.Collections.Generic;
using System.Linq;
using AM;
using MetaModel;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Seeds of the levels: which seed a level is played with (SeedController.GetSeed on the level's seed lists and the
	/// seed system's parameters), and the seeded generator the board draws from.
	/// </summary>
	public class Match3ToolsSeedTests : Match3ToolsMetaTest
	{
		public Match3ToolsSeedTests()
		{
			Asset("Preferences", "MetaModel.MetaPreferences", "\"m_difficultyParameters\": [{\"m_difficulty\": \"Normal\", \"m_goldMultiplier\": 1.0}, {\"m_difficulty\": \"Hard\", \"m_goldMultiplier\": 1.5}, {\"m_difficulty\": \"VeryHard\", \"m_goldMultiplier\": 2.0}]");
			Asset("SeedSystem", "MetaSeedSystemParameters", "\"m_everMonetized\": false, \"m_failComboForEasy\": 2, \"m_daysInactiveForEasy\": 100, \"m_winComboForHardSeeds\": 3");
			Asset("LevelData", "M3_LevelData", "");
			Asset("LevelSeeds", "MetaLevelSeedLists", "\"m_levelData\": {\"$resource\": \"ToolsMeta/LevelData\"}, \"m_testSeeds\": [101, 102], \"m_easySeeds\": [201], \"m_hardSeeds\": [301]");
		}

		static MetaMatch3Level Level()
		{
			return new MetaMatch3Level(Meta.Instance.FindObjects<M3_LevelData>().Single());
		}

		[Fact]
		public void SeedIsTheUnconditionalOneOnce_ThenTheTestSeeds_ThenEasyOnALossStreakOrHardOnAWinStreak_ElseRandom()
		{
			StartMeta();
			var level = Level();
			var preferences = MetaPreferences.Instance;

			SeedController.SetUnconditionalSeed(55);
			Assert.Equal(55, SeedController.GetSeed(level));
			Assert.Equal(new[] { 101, 102 }, new[] { SeedController.GetSeed(level), SeedController.GetSeed(level) }.OrderBy(s => s));
			var random = SeedController.GetSeed(level);
			Assert.DoesNotContain(random, new[] { 55, 101, 102, 201, 301 });

			preferences.LevelsLostInSeries = 2;
			Assert.Equal(201, SeedController.GetSeed(level));
			preferences.LevelsLostInSeries = 0;
			preferences.LevelsWonInSeries = 3;
			Assert.Equal(301, SeedController.GetSeed(level));
			Assert.DoesNotContain(SeedController.GetSeed(level), new[] { 101, 102, 201, 301 });
		}

		/// <summary>The meta data reloaded by an app restart (as after a cloud save is downloaded) are new objects: the level's seed lists are still found.</summary>
		[Fact]
		public void LevelsTestSeedsAreFoundAfterARestart()
		{
			StartMeta();
			Assert.Contains(SeedController.GetSeed(Level()), new[] { 101, 102 });

			App.Restart("test restart", RestartMode.Soft);
			Assert.True(RunUntil(() => App.RestartMode == RestartMode.None && Meta.Initialized && MetaControllers.Initialized, 200));

			Assert.Contains(SeedController.GetSeed(Level()), new[] { 101, 102 });
		}

		[Fact]
		public void GeneratorRepeatsItsSequenceForTheSameSeed()
		{
			var a = new RandomWithSeed(42);
			var b = new RandomWithSeed(7) { seed = 42 };
			var c = new RandomWithSeed(43);
			List<int> Draw(RandomWithSeed r)
			{
				var list = Enumerable.Range(0, 10).ToList();
				r.Shuffle(list);
				return list.Concat(Enumerable.Range(0, 20).Select(i => r.Range(3, 7))).Concat(new[] { (int)(r.uniform * 1000000) }).ToList();
			}

			var first = Draw(a);

			Assert.Equal(first, Draw(b));
			Assert.NotEqual(first, Draw(c));
			Assert.All(first.Skip(10).Take(20), v => Assert.InRange(v, 3, 6));
			a.seed = 42;
			Assert.Equal(first, Draw(a));
			Assert.True(Draw(new RandomWithSeed(0)).Skip(10).Distinct().Count() > 1);
		}

		/// <summary>The board lays out its orbs from the seed it is started with (SetUnconditionalSeed, as the experiments and the editor start it).</summary>
		[Fact]
		public void BoardsStartedWithTheSameSeedLayOutTheSameOrbs()
		{
			string[] Layout(int seed)
			{
				var data = Match3Board.Level(20, 5, "........", "........", "........", "........", "........", "........", "........", "........");
				var board = Match3Board.Start(data, seed, ready: false);
				var colors = board.Colors();
				Object.DestroyImmediate(board.gameObject);
				return colors;
			}

			var first = Layout(3);

			Assert.Equal(first, Layout(3));
			Assert.NotEqual(first, Layout(4));
		}
	}
}
