using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Autoplay experiments: the runner plays a level on the board prefab with a seed and gathers the outcome; the
	/// launcher (a batch run's scene: ExperimentLauncher with its ExperimentRunner) turns an experiment file into a results
	/// file and quits.
	/// </summary>
	public class Match3ToolsExperimentTests : EngineTest
	{
		static M3_LevelData Level(string name, int moves, int task)
		{
			var data = Match3Board.Level(moves, 4, "......", "......", "......", "......", "......", "......");
			data.name = name;
			Match3Board.Task(data, MetaMatch3TaskType.CollectColor1, task);
			return data;
		}

		static GameObject Experiments(bool launcher)
		{
			var go = new GameObject("Experiments");
			go.SetActive(false);
			var runner = go.AddComponent<ExperimentRunner>();
			Match3Board.Set(runner, "boardPrefab", Match3ToolsBoard.Prefab().GetComponent<M3_Board>());
			if (launcher) go.AddComponent<ExperimentLauncher>();
			return go;
		}

		static AutoplayerExperimentData Run(ExperimentRunner runner, int seed, M3_LevelData data)
		{
			var run = runner.RunExperiment(seed, data);
			Assert.True(RunUntil(() => run.GetAwaiter().IsCompleted, 3000));
			Assert.True(run.GetAwaiter().GetResult());
			return runner.LastResults;
		}

		[Fact]
		public void RunnerPlaysEachRunOnANewBoardAndGathersItsOutcome()
		{
			var runner = Experiments(false).GetComponent<ExperimentRunner>();
			runner.gameObject.SetActive(true);

			var won = Run(runner, 5, Level("Easy", 12, 20));
			Assert.Null(M3_Board.Instance);
			var lost = Run(runner, 9, Level("Hard", 3, 300));

			Assert.Equal(new object[] { 1, 5, true, 0, 0, 0 }, new object[] { won.runId, won.seed, won.win, won.task1Left, won.task2Left, won.task3Left });
			Assert.InRange(won.movesLeft, 0, 11);
			Assert.Equal(new object[] { 2, 9, false, 0, 0, 0 }, new object[] { lost.runId, lost.seed, lost.win, lost.movesLeft, lost.task2Left, lost.task3Left });
			Assert.InRange(lost.task1Left, 1, 299);
			Assert.Null(M3_Board.Instance);
			Assert.Equal(0, EngineLoop.ExceptionCount);
		}

		/// <summary>Started without the batch arguments (as this test process is): the launcher logs why and quits, running nothing.</summary>
		[Fact]
		public void LauncherWithoutBatchArgumentsLogsWhyAndQuits()
		{
			var go = Experiments(true);
			go.SetActive(true);

			Assert.True(RunUntil(() => EngineLoop.HasQuit, 30));

			var folder = Path.Combine(Application.dataPath, "..", "Experiments");
			var log = File.ReadAllText(Directory.GetFiles(folder, "*.txt").Single());
			Assert.Contains("[Error]\t[ExperimentLauncher] This application can only be run in batchmode!", log);
			Assert.Empty(Directory.GetFiles(folder, "*.csv"));
		}

		/// <summary>
		/// The real batch run, as the player launched with `-batchmode -nographics -experimentconfig file -skip 1 -max 2`:
		/// the process's stored command line (what Environment.GetCommandLineArgs returns) is set for this test only.
		/// -skip 1 drops Easy's seed 11, -max 2 cuts Hard to one run; a results file per level, then the quit.
		/// </summary>
		[Fact]
		public void LauncherRunsTheExperimentFileWithinItsLimitsIntoAResultsFilePerLevel()
		{
			var config = Path.Combine(DataPath, "experiments.csv");
			File.WriteAllLines(config, new[] { "Level;Repeat;SeedCount;Seeds", "Easy;1;0;11|12", "hard;2;0;\"13\"" });
			var argsField = typeof(Environment).GetField("s_commandLineArgs", BindingFlags.NonPublic | BindingFlags.Static);
			var savedArgs = (string[])argsField.GetValue(null);
			Assert.NotNull(savedArgs);
			try
			{
				argsField.SetValue(null, new[] { savedArgs[0], "-batchmode", "-nographics", "-experimentconfig", config, "-skip", "1", "-max", "2" });
				var go = Experiments(true);
				Match3Board.Set(go.GetComponent<ExperimentLauncher>(), "m_levels", new[] { Level("Easy", 12, 20), Level("Hard", 3, 300) });
				go.SetActive(true);

				Assert.True(RunUntil(() => EngineLoop.HasQuit, 3000));
			}
			finally { argsField.SetValue(null, savedArgs); }

			Assert.Equal(0, EngineLoop.ExceptionCount);
			var results = Directory.GetFiles(Path.Combine(Application.dataPath, "..", "Experiments"), "*.csv").Select(ReadWhenClosed).ToList();
			Assert.Equal(2, results.Count);
			var easy = results.Single(r => r[1].Contains("Easy"));
			var hard = results.Single(r => r[1].Contains("Hard"));
			Assert.Equal("Run;Level;Seed;Won;MovesLeft;Task1Left;Task2Left;Task3Left;Time", easy[0]);
			Assert.Equal(new[] { "2", "Easy", "12", "True" }, easy[1].Split(';').Take(4));
			Assert.Equal(new[] { "0", "0", "0" }, easy[1].Split(';').Skip(5).Take(3));
			Assert.Equal(new[] { "", ";Easy;;100%;12" }, easy.Skip(2));
			Assert.Equal(new[] { "3", "Hard", "13", "False", "0" }, hard[1].Split(';').Take(5));
			Assert.Equal(new[] { "", ";Hard;;0%;3" }, hard.Skip(2));
		}

		public override void Dispose()
		{
			// Application.Quit told every singleton that the application is quitting; this process goes on with other tests.
			typeof(AM.Singleton).GetField("s_IsApplicationQuiting", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
			base.Dispose();
		}

		/// <summary>The launcher closes its last results file from an unawaited clean-up: read it once that has run.</summary>
		static string[] ReadWhenClosed(string path)
		{
			for (int i = 0; ; i++)
			{
				try { return File.ReadAllLines(path); }
				catch (IOException) when (i < 100) { EngineLoop.Frame(); System.Threading.Thread.Sleep(10); }
			}
		}
	}
}
