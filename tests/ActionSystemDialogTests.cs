/*
 * Tests the dialog system from start to end. The constructor registers a dialog window prefab
 * built from plain objects, and Conversation and And build conversations and step conditions. Each
 * test hooks the dialog events with LogDialogEvents, opens the window and compares the whole log
 * at the end. The shared m_log list collects event, trigger and sequence entries in the order they
 * fire. Objects are created inactive and switched on only after their fields are set, so their
 * components wake with those fields in place.
 */
using System.Collections.Generic;
using AM.ActionSystem;
using AM.LocaleSystem;
using AM.WindowSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	public class ActionSystemDialogTests : GameObjectsTest
	{
		/// <summary>
		/// Every step shows this key's text. The first test expects it to read "Language", which
		/// has eight characters; that is where the 8 in the typing checks comes from.
		/// </summary>
		const string LanguageKey = "META_LANGUAGE_TITLE";
		readonly List<string> m_log = new List<string>();
		/// <summary>
		/// Kept so a test can change the prefab's bubble, such as its text speed, before the window
		/// is opened from the prefab.
		/// </summary>
		readonly DialogWindowBubble m_bubblePrefab;

		/// <summary>The dialog window's prefab: the bubble with its text, the next-step and skip-all buttons.</summary>
		public ActionSystemDialogTests()
		{
			// Registered under the window's prefab path so that opening MetaWindow_Dialog finds
			// this object.
			var prefab = Resources.AddPrefab("Assets/_Bundles/UI/UI_Commons/Prefabs/MetaWindows/Story/MetaWindow_Dialog");
			var bubble = Child("Bubble", prefab.transform, true);
			var text = Child("Text", bubble.transform, true).AddComponent<TextMeshProUGUI>();
			// The bubble is stored for later tests and wired to its text. The window's private
			// fields below are then set through reflection.
			var dialogBubble = m_bubblePrefab = bubble.AddComponent<DialogWindowBubble>();
			dialogBubble.m_textMesh = text;
			var next = Child("Next", prefab.transform, true).AddComponent<Button>();
			var skipAll = Child("Skip all", prefab.transform, true).AddComponent<Button>();
			var window = prefab.AddComponent<MetaWindow_Dialog>();
			Set(window, "m_dialogBubble", dialogBubble);
			Set(window, "m_nextStepButton", next);
			Set(window, "m_skipAllButton", skipAll);
		}

		/// <summary>A conversation: its steps are its children (each with the text key, shown for waitTime seconds, or until skipped when 0).</summary>
		static DialogWindowConversation Conversation(string name, params (string step, float waitTime)[] steps)
		{
			// Inactive so that every step exists as a child before the DialogWindowConversation
			// component wakes. The caller activates it.
			var go = Inactive(name);
			foreach (var (stepName, waitTime) in steps)
			{
				// Each step gets its own child, in the order given.
				var step = Child(stepName, go.transform).AddComponent<ConversationStep>();
				step.text = new LocaleString(LanguageKey);
				step.waitTime = waitTime;
			}
			return go.AddComponent<DialogWindowConversation>();
		}

		/// <summary>A condition over its immediate children: true with none false.</summary>
		static WorldConditionAnd And(Transform parent, params bool[] children)
		{
			var and = Child("and", parent).AddComponent<WorldConditionAnd>();
			foreach (var value in children)
				Set(Child(value ? "always" : "never", and.transform).AddComponent<WorldConditionBase>(), "m_reverse", !value);
			return and;
		}

		/// <summary>
		/// Logs the conversation's name at start and end and the step's name otherwise. Call it
		/// before the conversation starts, or the first entries are lost.
		/// </summary>
		void LogDialogEvents()
		{
			var events = EventsManager.Instance;
			events.DialogStart += c => m_log.Add("start " + c.name);
			events.DialogStepStart += (c, s) => m_log.Add("step " + s.name);
			events.DialogStepEnd += (c, s) => m_log.Add("step end " + s.name);
			events.DialogEnd += c => m_log.Add("end " + c.name);
		}

		/// <summary>
		/// Polls until the manager reports an open dialog window in the Opened state, and fails the
		/// test otherwise. The assignment inside the lambda hands the found window out.
		/// </summary>
		static MetaWindow_Dialog OpenWindow()
		{
			MetaWindow_Dialog window = null;
			Assert.True(RunUntil(() => (window = WindowManager.Instance.GetOpenWindow<MetaWindow_Dialog>()) != null && window.state == Window.State.Opened));
			return window;
		}

		[Fact]
		public void Conversation_PlaysItsStepsInTheDialogWindow_FiringTheDialogEvents_TriggersAndWaitingSteps()
		{
			// Two steps of half a second each, so the conversation ends on its own without a tap.
			var conversation = Conversation("Meet the dragon", ("greeting", 0.5f), ("farewell", 0.5f));
			conversation.gameObject.SetActive(true);
			LogDialogEvents();
			// This sequence logs "after the talk" only once its wait step sees the conversation
			// end, so that entry comes last.
			var afterTalk = Sequence("After the talk");
			var waitForEnd = Step<ActionStepWaitForConversation>(afterTalk, "wait for the end");
			Set(waitForEnd, "m_mode", ActionTriggerConversationMode.OnEnd);
			Set(waitForEnd, "m_targetConversation", conversation);
			LogStep(afterTalk, m_log, "after the talk");
			afterTalk.gameObject.SetActive(true);
			// When the dialog starts, this trigger invokes the afterTalk sequence, whose first
			// step then waits for the end.
			var onStart = Inactive("on start").AddComponent<OnDialogStartTrigger>();
			Set(onStart, "m_targetConversation", conversation);
			var invokeSequence = onStart.gameObject.AddComponent<WorldActionInvokeActionSequence>();
			Set(invokeSequence, "m_actionSequence", new List<ActionSequence> { afterTalk });
			Set(onStart, "m_actionToPerform", invokeSequence);
			onStart.gameObject.SetActive(true);
			// The end trigger logs through its UnityEvent. The expected log puts its entry right
			// after the DialogEnd entry.
			var onEnd = Inactive("on end").AddComponent<OnDialogEndTrigger>();
			Set(onEnd, "m_targetConversation", conversation);
			((UnityEngine.Events.UnityEvent)Get(onEnd, "m_unityActionToPerform")).AddListener(() => m_log.Add("end trigger"));
			onEnd.gameObject.SetActive(true);
			Manager();
			var talk = new GameObject("dragon").AddComponent<WorldActionInvokeConversation>();
			Set(talk, "m_conversation", conversation);
			// One frame lets the newly activated triggers and the talk component wake.
			EngineLoop.RunFrames(1);

			talk.Invoke();
			var window = OpenWindow();
			var bubble = (DialogWindowBubble)Get(window, "m_dialogBubble");
			Assert.True(RunUntil(() => m_log.Contains("step greeting")));
			Assert.True(bubble.IsVisible);
			Assert.Equal("Language", bubble.m_textMesh.text);
			// maxVisibleCharacters reaching 8, the length of "Language", means the typing reveal
			// has finished.
			Assert.True(RunUntil(() => bubble.m_textMesh.maxVisibleCharacters == 8, 10));

			Assert.True(RunUntil(() => window.state == Window.State.Closed, 120));
			Assert.True(RunUntil(() => m_log.Contains("after the talk"), 30));
			// The step events of each step come in pairs before the next step starts. The end
			// event fires before the end trigger, and the sequence started at the dialog's start
			// logs last.
			Assert.Equal(new[] { "start Meet the dragon", "step greeting", "step end greeting", "step farewell", "step end farewell", "end Meet the dragon", "end trigger", "after the talk" }, m_log);
			Assert.False(bubble.IsVisible);
		}

		[Fact]
		public void DialogTaps_FirstCompletesTheTyping_NextSkipsTheStep_SkipAllEndsIt_StepsWhoseConditionFailsArePassedOver()
		{
			// Set on the prefab before the window opens, so the window's bubble uses it. The test
			// then expects the text still to be animating when the next button shows.
			m_bubblePrefab.m_textSpeed = 4;
			// A wait time of 0 keeps each step up until it is tapped.
			var conversation = Conversation("Quarrel", ("a", 0), ("b", 0), ("c", 0), ("d", 0));
			var steps = conversation.GetComponentsInChildren<ConversationStep>(true);
			// b's only false condition is a grandchild, which the and doesn't read; c has a false child.
			var bCondition = And(steps[1].transform, true);
			// This false leaf sits under a group child, out of the and's direct reach, so b's
			// condition still holds.
			Set(Child("never", Child("group", bCondition.transform).transform).AddComponent<WorldConditionBase>(), "m_reverse", true);
			steps[1].condition = bCondition;
			// c's and has a false direct child, so c is passed over and never appears in the log.
			steps[2].condition = And(steps[2].transform, true, false);
			conversation.gameObject.SetActive(true);
			LogDialogEvents();
			// Fires only for step b of this conversation, so "b trigger" follows "step b".
			var onStepB = Inactive("on b").AddComponent<OnDialogStepStartTrigger>();
			Set(onStepB, "m_targetConversation", conversation);
			Set(onStepB, "m_targetStep", steps[1]);
			((UnityEngine.Events.UnityEvent)Get(onStepB, "m_unityActionToPerform")).AddListener(() => m_log.Add("b trigger"));
			onStepB.gameObject.SetActive(true);
			EngineLoop.RunFrames(1);

			// Opened directly with the conversation as its argument, not through a world action.
			WindowManager.Instance.OpenWindow<MetaWindow_Dialog>(conversation);
			var window = OpenWindow();
			var bubble = (DialogWindowBubble)Get(window, "m_dialogBubble");
			var next = (Button)Get(window, "m_nextStepButton");
			Assert.True(RunUntil(() => next.gameObject.activeSelf, 30));
			Assert.True(bubble.IsAnimatingText());

			// The first tap while the text is typing only completes the text: all 8 characters
			// show, and the log after five frames shows that no step has ended.
			Click(next);
			Assert.Equal(8, bubble.m_textMesh.maxVisibleCharacters);
			EngineLoop.RunFrames(5);
			Assert.Equal(new[] { "start Quarrel", "step a" }, m_log);
			// The second tap ends a. b comes next because its condition passes.
			Click(next);
			Assert.True(RunUntil(() => m_log.Contains("step b"), 10));

			// Skip-all from b leaves no "step end b" in the log, passes over c by its condition,
			// still logs "step d" without its end, and then ends the conversation.
			Click((Button)Get(window, "m_skipAllButton"));
			Assert.True(RunUntil(() => window.state == Window.State.Closed, 60));
			Assert.Equal(new[] { "start Quarrel", "step a", "step end a", "step b", "b trigger", "step d", "end Quarrel" }, m_log);
		}
	}
}
