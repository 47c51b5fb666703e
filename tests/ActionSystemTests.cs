using System;
using System.Collections.Generic;
using System.Reflection;
using AM.ActionSystem;
using AM.MetaSystem;
using AM.WindowSystem;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// What the service and scripting tests share: game objects assembled as the game's prefabs hold them (serialized
	/// fields set before the object wakes), clicks, and the meta data shipped under the Resources folders.
	/// </summary>
	public abstract class GameObjectsTest : EngineTest
	{
		/// <summary>Sets a serialized (private) field, looked up through the base classes; an int sets an enum field (private enums).</summary>
		protected static T Set<T>(T target, string field, object value)
		{
			for (var t = target.GetType(); t != null; t = t.BaseType)
			{
				var f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
				if (f == null) continue;
				f.SetValue(target, f.FieldType.IsEnum && value is int n ? Enum.ToObject(f.FieldType, n) : value);
				return target;
			}
			throw new ArgumentException(target.GetType().Name + " has no field " + field);
		}

		protected static object Get(object target, string field)
		{
			for (var t = target.GetType(); t != null; t = t.BaseType)
			{
				var f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
				if (f != null) return f.GetValue(target);
			}
			throw new ArgumentException(target.GetType().Name + " has no field " + field);
		}

		/// <summary>A game object that wakes only when activated, so its components' fields can be set first.</summary>
		protected static GameObject Inactive(string name, Transform parent = null, bool rect = false)
		{
			var go = rect ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
			go.SetActive(false);
			if (parent != null) go.transform.SetParent(parent, false);
			return go;
		}

		protected static GameObject Child(string name, Transform parent, bool rect = false)
		{
			var go = rect ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
			go.transform.SetParent(parent, false);
			return go;
		}

		/// <summary>A player's click: reaches onClick only on an active, interactable button.</summary>
		protected static void Click(Button button) { button.OnPointerClick(new PointerEventData(EventSystem.current)); }

		/// <summary>
		/// The meta scene's MetaManager (the game's Meta) on the meta data shipped in the Resources folders under "Meta",
		/// with the local save; Meta.Instance once initialized.
		/// </summary>
		protected static Meta StartMeta()
		{
			var go = Inactive("Meta");
			Set(go.AddComponent<MetaResourcesBucket>(), "m_resourcesPath", "Assets/014_AM/Resources/Meta");
			go.AddComponent<MetaLocalSaveReader>();
			go.AddComponent<MetaLocalSaveWriter>();
			go.AddComponent<Meta>();
			go.SetActive(true);
			Assert.True(RunUntil(() => MetaManager.Initialized));
			return Meta.Instance;
		}

		protected static ActionSequence Sequence(string name, ActionSequence.Type type = ActionSequence.Type.Unspecified)
		{
			var sequence = Inactive(name).AddComponent<ActionSequence>();
			Set(sequence, "m_type", type);
			return sequence;
		}

		/// <summary>A step on its own child of the sequence, appended to the sequence's steps.</summary>
		protected static T Step<T>(ActionSequence sequence, string name, bool waitForPrevious = true) where T : ActionStep
		{
			var step = Child(name, sequence.transform).AddComponent<T>();
			Set(step, "m_waitUntilPreviousStepCompleted", waitForPrevious);
			sequence.ActionSteps.Add(step);
			return step;
		}

		protected static ActionStepInvokeUnityEvent LogStep(ActionSequence sequence, List<string> log, string text)
		{
			var step = Step<ActionStepInvokeUnityEvent>(sequence, text);
			((UnityEngine.Events.UnityEvent)Get(step, "m_event")).AddListener(() => log.Add(text));
			return step;
		}

		protected static ActionManager Manager()
		{
			Assert.True(RunUntil(() => ActionManager.Initialized));
			return ActionManager.Instance;
		}

		protected static T Find<T>(string metaID) where T : MetaObject
		{
			var found = MetaManager.Instance.FindObject(metaID) as T;
			Assert.True(found != null, "no meta object " + metaID);
			return found;
		}
	}

	public class ActionSystemTests : GameObjectsTest
	{
		readonly List<string> m_log = new List<string>();

		[Fact]
		public void TriggerButton_RunsTheSequence_StepsInTurn_AStepNotWaitingStartsWithTheOneBefore()
		{
			var sequence = Sequence("Welcome", ActionSequence.Type.Tutorial);
			LogStep(sequence, m_log, "hello");
			var wait = Step<ActionStepWaitForSeconds>(sequence, "wait");
			Set(wait, "m_delay", 1f);
			var banner = new GameObject("banner");
			banner.SetActive(false);
			var show = Step<ActionStepActivate>(sequence, "show banner", waitForPrevious: false);
			show.GetType().GetField("m_elements", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(show, new List<GameObject> { banner });
			LogStep(sequence, m_log, "bye");
			sequence.gameObject.SetActive(true);

			var trigger = Inactive("Play button").AddComponent<ActionTriggerButton>();
			Set(trigger, "m_actionsToInvoke", new List<ActionSequence> { sequence });
			trigger.gameObject.SetActive(true);
			var manager = Manager();
			EngineLoop.RunFrames(1);
			Assert.Equal(ActionSequence.State.Initializing, sequence.SequenceState);

			Click(trigger.GetComponent<Button>());
			Assert.True(RunUntil(() => wait.IsRunning));
			Assert.Same(sequence, manager.PlayingSequence);
			Assert.Equal(new[] { "hello" }, m_log);
			Assert.True(banner.activeSelf);
			Assert.True(show.IsCompleted);

			EngineLoop.RunFrames(15);
			Assert.Equal(new[] { "hello" }, m_log);
			Assert.True(RunUntil(() => sequence.SequenceState == ActionSequence.State.Finished, 60));
			Assert.Equal(new[] { "hello", "bye" }, m_log);
			Assert.True(sequence.IsCompleted);
			Assert.Null(manager.PlayingSequence);
		}

		[Fact]
		public void StepWhoseExecutionConditionFails_IsSkipped_AndTheSequenceGoesOn()
		{
			var sequence = Sequence("Shop tip");
			LogStep(sequence, m_log, "first");
			var onlyOverAWindow = LogStep(sequence, m_log, "point at the window");
			var anyWindowOpen = Child("any window open", sequence.transform).AddComponent<ActionConditionAnyWindow>();
			Set(anyWindowOpen, "m_open", true);
			Set(onlyOverAWindow, "m_executionCondition", anyWindowOpen);
			LogStep(sequence, m_log, "last");
			sequence.gameObject.SetActive(true);

			Manager().CallAction(sequence);
			Assert.True(RunUntil(() => sequence.SequenceState == ActionSequence.State.Finished, 30));
			Assert.Equal(new[] { "first", "last" }, m_log);
			Assert.True(sequence.IsCompleted);
		}

		[Fact]
		public void Skip_FinalizesARunningStepAtOnce_AndAStepNotStartedYetNeverRuns()
		{
			var sequence = Sequence("Long intro");
			var wait = Step<ActionStepWaitForSeconds>(sequence, "wait");
			Set(wait, "m_delay", 60f);
			var skipped = LogStep(sequence, m_log, "skipped");
			LogStep(sequence, m_log, "after");
			sequence.gameObject.SetActive(true);

			Manager().CallAction(sequence);
			Assert.True(RunUntil(() => wait.IsRunning));
			skipped.Skip();
			Assert.True(skipped.IsCompleted);
			wait.Skip();
			Assert.True(RunUntil(() => sequence.SequenceState == ActionSequence.State.Finished, 30));
			Assert.Equal(new[] { "after" }, m_log);
		}
	}
}
