/*
 * Drives the first start end to end. It waits for the meta systems, scene loader and window
 * manager to report initialization, then pushes MetaInitialFlow one step at a time and checks
 * which scene becomes active after each step. Each level is won through the gameplay screen's Win
 * and the summary window's button, and the flow state is read once that window has closed. A
 * second test checks that SetStep neither skips ahead to Intro2 nor moves back to Intro1.
 */
using AM.WindowSystem;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>The first start (MetaInitialFlow): the intros and the first two levels, then the map.</summary>
	public class MetaFeaturesFlowTests : MetaFeaturesTest
	{
		/// <summary>
		/// Reports a win of 10 to the board, waits for the summary to finish opening, presses its
		/// first Button, then waits for it to close. Callers read flow.CurrentState only after this
		/// returns.
		/// </summary>
		static void WinFromTheSummary(CanvasScreenMatch3Gameplay screen)
		{
			screen.Win(10);
			var summary = WindowManager.Instance.GetOpenWindow<MetaWindow_Match3Summary>();
			Assert.True(RunUntil(() => summary.state == Window.State.Opened));
			summary.GetComponentInChildren<Button>().onClick.Invoke();
			Assert.True(RunUntil(() => summary.state == Window.State.Closed));
		}

		static void InScene(string name)
		{
			// Both conditions must hold together, so the check passes only once the named scene is
			// active and the loader has also stopped loading. On timeout the message gives the
			// active scene, the loading flag, the target scene and the log.
			Assert.True(RunUntil(() => SceneManager.GetActiveScene().name == name && !SceneLoader.Instance.IsLoading), SceneManager.GetActiveScene().name + " loading " + SceneLoader.Instance.IsLoading + " target " + SceneLoader.Instance.TargetSceneName + Log());
		}

		[Fact]
		public void FirstStart_GoesThroughIntro1Level1Intro2Level2_ToTheMap()
		{
			LevelPrefabs();
			// The discarded reads of EarlyInstance are done only for their side effect of bringing
			// the loader and window manager up before the wait.
			_ = SceneLoader.EarlyInstance;
			_ = WindowManager.EarlyInstance;
			Assert.True(RunUntil(() => Meta.Initialized && SceneLoader.Initialized && !SceneLoader.Instance.IsLoading && AM.BundleSystem.BundleManager.Initialized && MetaControllers.Initialized && WindowManager.Initialized));
			var flow = MetaInitialFlow.Instance;
			Assert.Equal(MetaInitialFlowState.Intro1, flow.CurrentState);
			// Lives are counted before Level1 so the test can check that the first level is
			// entered without spending one.
			int lives = MetaControllers.Instance.Lives.Count();

			// Resume is what loads the Intro1 scene; InScene waits for that load to end.
			flow.Resume();
			InScene("Intro1");

			// The intro ends by stepping on: the first level, entered free.
			flow.SetStep(MetaInitialFlowState.Level1);
			var screen = InGameplay();
			var first = screen.Match3Level;
			Assert.Equal(1, first.Number);
			Assert.Equal(lives, MetaControllers.Instance.Lives.Count());
			WinFromTheSummary(screen);
			// By the time the summary has closed, winning Level1 has moved the flow to Intro2.
			Assert.Equal(MetaInitialFlowState.Intro2, flow.CurrentState);
			InScene("Intro2");

			flow.SetStep(MetaInitialFlowState.Level2);
			screen = InGameplay();
			Assert.Equal(2, screen.Match3Level.Number);
			WinFromTheSummary(screen);
			Assert.Equal(MetaInitialFlowState.Finished, flow.CurrentState);
			InScene("Meta");
			// m_firstQuest is private, so it is read by reflection. Finishing both levels must
			// also finish that quest and leave the main path at level 3, the one after the two
			// played.
			Assert.True(((MetaModel.MetaHatchQuest)GetField(flow, "m_firstQuest")).IsFinished);
			Assert.Equal(3, MetaLevelPath.MainPath.CurrLevelNumber);
		}

		[Fact]
		public void FirstStart_NeverStepsBack_NorToTheSecondIntroBeforeTheFirstLevelIsWon()
		{
			_ = SceneLoader.EarlyInstance;
			Assert.True(RunUntil(() => Meta.Initialized && SceneLoader.Initialized && !SceneLoader.Instance.IsLoading && AM.BundleSystem.BundleManager.Initialized && MetaControllers.Initialized));
			var flow = MetaInitialFlow.Instance;

			// Asking for Intro2 straight from the initial Intro1 state, with Level1 never won,
			// must leave Start active and no switch pending after ten frames.
			flow.SetStep(MetaInitialFlowState.Intro2);
			EngineLoop.RunFrames(10);
			Assert.Equal("Start", SceneManager.GetActiveScene().name);
			Assert.False(SceneLoader.Instance.SwitchPending);

			// Asking for Intro1 afterwards does not step back. CurrentState stays Intro2, which
			// shows the earlier SetStep recorded Intro2 even though it loaded no scene.
			flow.SetStep(MetaInitialFlowState.Intro1);
			EngineLoop.RunFrames(10);
			Assert.Equal(MetaInitialFlowState.Intro2, flow.CurrentState);
			Assert.Equal("Start", SceneManager.GetActiveScene().name);
		}
	}
}
