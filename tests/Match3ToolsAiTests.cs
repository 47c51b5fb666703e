using System;
using System.Collections.Generic;
using System.Linq;
using AM;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests
{
	public class Match3ToolsAiTests : EngineTest
	{
		readonly ITestOutputHelper m_out;
		public Match3ToolsAiTests(ITestOutputHelper o) { m_out = o; }

		[Fact]
		public void AutoPlayPlaysALevelToItsEnd()
		{
			var data = Match3Board.Level(12, 4,
				"......",
				"......",
				"......",
				"......",
				"......",
				"......");
			Match3Board.Task(data, MetaMatch3TaskType.CollectColor1, 20);
			var board = Match3Board.Start(data, seed: 5);
			var errors = new List<string>();
			Application.logMessageReceived += (m, s, t) => { if (t != LogType.Log && t != LogType.Warning) errors.Add(m + "\n" + string.Join("\n", s.Split((char)10).Skip(3).Take(8))); };
			var finished = new List<bool>();
			int moves = 0;
			M3_EventSystem.OnGameFinished += (win, cascade) => finished.Add(win);
			M3_EventSystem.OnUserPerformedMove += left => moves++;
			_ = M3_AutoPlay.EarlyInstance;
			Assert.True(RunUntil(() => M3_AutoPlay.Initialized, 30));
			M3_AutoPlay.Instance.Activate();
			bool ended = RunUntil(() => finished.Count > 0, 20000);
			EngineLoop.RunFrames(100);
			m_out.WriteLine("exceptions " + EngineLoop.ExceptionCount + " ended " + M3_Board.HasGameEnded);
			m_out.WriteLine($"ended {ended} finished {string.Join(",", finished)} moves {moves} left {board.MovesLeft} frames {Time.frameCount} task {data.m_task1.FulfilledCount}");
			foreach (var e in errors.Take(20)) m_out.WriteLine(e);
			Assert.True(ended);
		}
	}
}
