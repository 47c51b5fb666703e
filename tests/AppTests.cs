/*
 * Drives App's restart cycle and the Bootstrap sequence through the engine loop, and checks the
 * order of the events each one produces. The restart tests subscribe to App's three restart events
 * and wait for RestartMode to return to None. The bootstrap test builds a Bootstrap with two
 * elements and waits for scene one to become active.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AM;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
	public class AppTests : EngineTest
	{
		[Fact]
		public void Restart_RunsItsPhasesInOrderAndWaitsForItsLocks()
		{
			var log = new List<string>();
			IDisposable hold = null;
			// The lock taken in the first event stops the restart before the scene swap, and it
			// stays stopped until the lock is disposed below.
			Action<RestartMode> will = m => { log.Add("will"); hold = App.RestartLock(RestartLockType.HoldCurrentScene); };
			Action<RestartMode> restart = m => log.Add("restart in " + SceneManager.GetActiveScene().name + " of " + SceneManager.sceneCount);
			Action<RestartMode> did = m => log.Add("did in " + SceneManager.GetActiveScene().buildIndex);
			App.OnWillRestart += will; App.OnRestart += restart; App.OnDidRestart += did;
			try
			{
				new GameObject("old");
				App.Restart("test", RestartMode.Soft);
				// A second request in the same mode is ignored while a restart runs, but a request
				// in another mode throws.
				App.Restart("same mode again is ignored", RestartMode.Soft);
				Assert.Throws<InvalidOperationException>(() => App.Restart("other mode", RestartMode.Hard));
				// Five frames pass with the lock held, and nothing after the first event runs, so
				// the old object survives.
				EngineLoop.RunFrames(5);
				Assert.Equal(new[] { "will" }, log);
				Assert.NotNull(GameObject.Find("old"));

				hold.Dispose();
				Assert.True(RunUntil(() => App.RestartMode == RestartMode.None));
				// The restart event runs with RestartScene as the only loaded scene, and the
				// restart ends in build index 0.
				Assert.Equal(new[] { "will", "restart in RestartScene of 1", "did in 0" }, log);
				Assert.Null(GameObject.Find("old"));
			}
			finally { App.OnWillRestart -= will; App.OnRestart -= restart; App.OnDidRestart -= did; }
		}

		/// <summary>
		/// Counts OnFinalize calls so the test can check that a restart finalizes the singleton
		/// once.
		/// </summary>
		public class Counted : SceneSingleton<Counted> { public static int Finalized; protected override void OnFinalize() { Finalized++; } }

		[Fact]
		public void Restart_FinalizesASceneSingletonOnce()
		{
			Counted.Finalized = 0;
			// Reading Instance creates the singleton before the restart.
			Assert.NotNull(Counted.Instance);
			App.Restart("test", RestartMode.Soft);
			Assert.True(RunUntil(() => App.RestartMode == RestartMode.None));
			Assert.False(Counted.Instantiated);
			Assert.Equal(1, Counted.Finalized);
		}

		[Fact]
		public void RestartLock_OutsideARestartThrows()
		{
			Assert.Throws<InvalidOperationException>(() => App.RestartLock());
			// None names no restart, so it is rejected as an argument.
			Assert.Throws<ArgumentException>(() => App.Restart("x", RestartMode.None));
		}

		/// <summary>
		/// Each phase is logged so the test can check that Initialize runs for every element before
		/// any Invoke starts.
		/// </summary>
		class Element : BootstrapElement
		{
			public static readonly List<string> Log = new List<string>();
			public string Id;
			protected override void Initialize() { Log.Add("init " + Id); }
			protected override IEnumerator Invoke()
			{
				Log.Add("start " + Id);
				// This wait spans frames, so element b starting before a ends would show up in the
				// log.
				yield return new WaitForSeconds(0.1f);
				Log.Add("end " + Id);
			}
		}

		[Fact]
		public void Bootstrap_InitializesAllThenInvokesEachInTurnThenLoadsSceneOne()
		{
			Element.Log.Clear();
			var go = new GameObject("Bootstrap");
			// Unity makes no lifecycle calls on components of an inactive object until it is
			// activated, so both Ids are set before Bootstrap and the elements start.
			go.SetActive(false);
			go.AddComponent<Bootstrap>();
			go.AddComponent<Element>().Id = "a";
			go.AddComponent<Element>().Id = "b";
			go.SetActive(true);

			Assert.True(RunUntil(() => SceneManager.GetActiveScene().buildIndex == 1));
			Assert.Equal(new[] { "init a", "init b", "start a", "end a", "start b", "end b" }, Element.Log);
		}
	}
}
