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
		/// The launcher's batch run past its argument checks, which this process can't pass (it reads the process's command
		/// line): its own pieces in PlayerStart's order, on its own fields. Each line of the experiment file is read by its
		/// DecodeExperiment into one experiment per seed (as ValidateInputData does), the -skip 1 -max 2 limits are its
		/// m_skipCount and m_maxRuns, the known levels its m_levels (EditorSetupLevels' list); then LimitExperiments,
		/// RunExperiments and DisplayResultsAndQuit.
		/// </summary>
		[Fact]
		public void LauncherRunsTheExperimentsWithinItsLimitsIntoAResultsFilePerLevel()
		{
			var go = Experiments(true);
			var launcher = go.GetComponent<ExperimentLauncher>();
			launcher.enabled = false;
			go.SetActive(true);
			Match3Board.Set(launcher, "m_experimentRunner", go.GetComponent<ExperimentRunner>());
			Match3Board.Set(launcher, "m_levels", new[] { Level("Easy", 12, 20), Level("Hard", 3, 300) });
			Match3Board.Set(launcher, "m_skipCount", 1);
			Match3Board.Set(launcher, "m_maxRuns", 2);
			var configType = typeof(ExperimentLauncher).GetNestedType("ExperimentConfig", BindingFlags.NonPublic);
			var experiments = (System.Collections.IList)Activator.CreateInstance(typeof(System.Collections.Generic.List<>).MakeGenericType(configType));
			foreach (var line in new[] { "Easy;1;0;11|12", "hard;2;0;\"13\"" })
			{
				var args = new object[] { line, null, null };
				Assert.True((bool)Call(launcher, "DecodeExperiment", args));
				foreach (var seed in (int[])args[2])
				{
					var config = System.Runtime.CompilerServices.RuntimeHelpers.GetObjectValue(args[1]);
					configType.GetField("seed").SetValue(config, seed);
					experiments.Add(config);
				}
			}
			Match3Board.Set(launcher, "m_experimentsToRun", experiments);

			Call(launcher, "LimitExperiments");
			var run = Call(launcher, "RunExperiments", Match3Board.Get(launcher, "m_experimentsToRun"));
			var awaiter = run.GetType().GetMethod("GetAwaiter").Invoke(run, null);
			Assert.True(RunUntil(() => (bool)awaiter.GetType().GetProperty("IsCompleted").GetValue(awaiter), 3000));
			Call(launcher, "DisplayResultsAndQuit");

			Assert.True(EngineLoop.HasQuit);
			var results = Directory.GetFiles(Path.Combine(Application.dataPath, "..", "Experiments"), "*.csv").OrderBy(f => f).Select(ReadWhenClosed).ToList();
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

		static object Call(object target, string method, params object[] args)
		{
			return target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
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
