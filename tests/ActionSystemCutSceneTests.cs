/*
 * Checks the meta scene's cut-scene queue against the frame loop: each test builds the meta scene,
 * gets the queue from Queue() so that every state it reports lands in m_log, adds cut scenes made
 * by CutScene, then runs frames and checks their states. The tests require that a higher priority
 * plays first, that equal priorities play in the order added and that a repeat add is ignored.
 * They also require that once a cut scene finishes the next waits for an application resume. A
 * running tutorial or an open window holds the queue, while ForcePlay triggers at once.
 */
using System.Collections.Generic;
using AM.ActionSystem;
using AM.MetaSystem;
using AM.WindowSystem;
using UniRx;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class ActionSystemCutSceneTests : GameObjectsTest
	{
		readonly List<string> m_log = new List<string>();

		public ActionSystemCutSceneTests() { BuildMetaScene(); }

		static MetaQueueableCutScene CutScene(string name, int priority)
		{
			var cutScene = ScriptableObject.CreateInstance<MetaQueueableCutScene>();
			cutScene.name = name;
			return Set(cutScene, "m_priority", priority);
		}

		/// <summary>The queue as the game makes it before the meta scene loads, logging every state it reports.</summary>
		CutSceneQueueManager Queue()
		{
			var queue = CutSceneQueueManager.EarlyInstance;
			// Only the getter matters here, since the string is thrown away; the wait below then
			// needs all three managers to report Initialized.
			WindowQueueManager.EarlyInstance.ToString();
			Assert.True(RunUntil(() => CutSceneQueueManager.Initialized && WindowQueueManager.Initialized && MetaManager.Initialized));
			queue.CutScenes.Subscribe(c => m_log.Add(c.name + " " + c.State));
			return queue;
		}

		static void Resume() { EngineLoop.SendApplicationMessage("OnApplicationPause", false); }

		[Fact]
		public void CutScenesQueuedWhileLoading_PlayHighestPriorityFirst_OnceTheMapIsIdle_TheNextOnResume()
		{
			var queue = Queue();
			var egg = CutScene("Egg hatches", 100);
			var dragon = CutScene("Dragon arrives", 300);
			var eggStates = new List<MetaQueueableCutScene.CutSceneState>();
			queue.AddAsObservable(egg).Subscribe(eggStates.Add);
			queue.Add(dragon);
			Assert.Equal(MetaQueueableCutScene.CutSceneState.Queued, egg.State);

			WaitForMap();
			// Dragon (300) triggers ahead of egg (100) even though egg was added first.
			Assert.True(RunUntil(() => dragon.State == MetaQueueableCutScene.CutSceneState.Triggered, 90));
			Assert.Equal(MetaQueueableCutScene.CutSceneState.Queued, egg.State);
			queue.NotifyCutSceneFinished(dragon);
			// Ninety frames after dragon finishes, egg is still Queued, because the next cut scene
			// waits for a resume rather than for frames.
			EngineLoop.RunFrames(90);
			Assert.Equal(MetaQueueableCutScene.CutSceneState.Queued, egg.State);

			Resume();
			Assert.True(RunUntil(() => egg.State == MetaQueueableCutScene.CutSceneState.Triggered, 90));
			queue.NotifyCutSceneFinished(egg);
			// eggStates has no Queued entry although m_log does, so the observable from
			// AddAsObservable reports only the states reached after the add.
			Assert.Equal(new[] { MetaQueueableCutScene.CutSceneState.Triggered, MetaQueueableCutScene.CutSceneState.Finished }, eggStates);
			Assert.Equal(new[] { "Egg hatches Queued", "Dragon arrives Queued", "Dragon arrives Triggered", "Dragon arrives Finished", "Egg hatches Triggered", "Egg hatches Finished" }, m_log);
		}

		[Fact]
		public void CutScenesOfEqualPriority_AreBothQueued_AndPlayInTheOrderAdded_ACutSceneAddedTwiceOnce()
		{
			var queue = Queue();
			var first = CutScene("First", 100);
			var second = CutScene("Second", 100);
			queue.Add(first);
			queue.Add(second);
			// Adding first a second time leaves a single "First Queued" in the log checked below.
			queue.Add(first);
			WaitForMap();

			Assert.True(RunUntil(() => first.State == MetaQueueableCutScene.CutSceneState.Triggered, 90));
			Assert.Equal(MetaQueueableCutScene.CutSceneState.Queued, second.State);
			queue.NotifyCutSceneFinished(first);
			Resume();
			Assert.True(RunUntil(() => second.State == MetaQueueableCutScene.CutSceneState.Triggered, 90));
			Assert.Equal(new[] { "First Queued", "Second Queued", "First Triggered", "First Finished", "Second Triggered" }, m_log);
		}

		public class NewsWindow : Window { }

		[Fact]
		public void BusyMap_HoldsTheQueue_WhileATutorialPlaysOrAWindowIsOnTop_ForcePlayDoesNotWait()
		{
			var queue = Queue();
			WaitForMap();
			var tutorial = Sequence("Tutorial", ActionSequence.Type.Tutorial);
			var waitForWindow = Step<ActionStepWaitForCondition>(tutorial, "wait for a window");
			Set(waitForWindow, "m_conditions", new List<ActionCondition> { Set(Child("any window", tutorial.transform).AddComponent<ActionConditionAnyWindow>(), "m_open", true) });
			tutorial.gameObject.SetActive(true);
			Manager().CallAction(tutorial);
			Assert.True(RunUntil(() => waitForWindow.IsRunning));

			var intro = CutScene("Intro", 100);
			queue.Add(intro);
			// A resume and 90 frames while the tutorial step is still waiting leave intro Queued.
			Resume();
			EngineLoop.RunFrames(90);
			Assert.Equal(MetaQueueableCutScene.CutSceneState.Queued, intro.State);

			// The open window meets the tutorial's any-window condition, so the tutorial finishes,
			// yet intro stays Queued while the window is on top.
			var news = WindowManager.Instance.OpenWindow<NewsWindow>();
			Assert.True(RunUntil(() => tutorial.SequenceState == ActionSequence.State.Finished));
			EngineLoop.RunFrames(90);
			Assert.Equal(MetaQueueableCutScene.CutSceneState.Queued, intro.State);

			var urgent = CutScene("Urgent", 1);
			// Triggered at once, with no frames run and the window still open, despite a priority
			// of only 1.
			queue.ForcePlay(urgent);
			Assert.Equal(MetaQueueableCutScene.CutSceneState.Triggered, urgent.State);

			news.CloseWindow();
			Assert.True(RunUntil(() => intro.State == MetaQueueableCutScene.CutSceneState.Triggered, 90));
			// Urgent still logs Queued before Triggered, and intro triggers only after the window
			// closes.
			Assert.Equal(new[] { "Intro Queued", "Urgent Queued", "Urgent Triggered", "Intro Triggered" }, m_log);
		}
	}
}
