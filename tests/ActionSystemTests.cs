using System;
using System.Collections.Generic;
using System.Reflection;
using AM.ActionSystem;
using AM.MetaSystem;
using AM.WindowSystem;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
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
		/// <summary>Resources come from the game's Resources folders under the checkout.</summary>
		protected GameObjectsTest()
		{
			Environment.SetEnvironmentVariable("UNITY_RESOURCES_PATH", null);
		}

		/// <summary>Sets a serialized (private) field, looked up through the base classes; an int sets an enum field (private enums).</summary>
		protected static T Set<T>(T target, string field, object value)
		{
			var f = FieldOf(target, field);
			f.SetValue(target, f.FieldType.IsEnum && value is int n ? Enum.ToObject(f.FieldType, n) : value);
			return target;
		}

		protected static object Get(object target, string field) { return FieldOf(target, field).GetValue(target); }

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

		/// <summary>The meta data folders the tests load: the game's base data, the services' objects, the ads feature and the game's set (dragons, decorations, daily reward, lottery, producers).</summary>
		protected static readonly string[] MetaFolders = { "Base", "Services", "Features/Ads", "Game" };

		/// <summary>
		/// The meta scene's MetaManager (the game's Meta) with a resources bucket for each of the meta data folders under
		/// Resources/Meta, and the local save; Meta.Instance once initialized.
		/// </summary>
		protected static Meta StartMeta()
		{
			BuildMeta();
			Assert.True(RunUntil(() => MetaManager.Initialized));
			return Meta.Instance;
		}

		static void BuildMeta()
		{
			var go = Inactive("Meta");
			foreach (var folder in MetaFolders)
				Set(Child(folder, go.transform).AddComponent<MetaResourcesBucket>(), "m_resourcesPath", "Assets/Resources/Meta/" + folder);
			go.AddComponent<MetaLocalSaveReader>();
			go.AddComponent<MetaLocalSaveWriter>();
			go.AddComponent<Meta>();
			go.SetActive(true);
		}

		bool m_metaScene;

		/// <summary>
		/// The game started in its meta scene (build scene 0): the SceneLoader (its prefab, loading on start), the Meta
		/// and the CanvasScreenManager with the map screen.
		/// </summary>
		protected void BuildMetaScene()
		{
			m_metaScene = true;
			SceneManager.SetBuildScenes("Meta");
			SceneManager.SetSceneBuilder("Meta", () =>
			{
				var loader = Resources.AddPrefab("Assets/Bundles/Sync/Prefabs/Singletons/(Singleton)SceneLoader").AddComponent<SceneLoader>();
				Set(loader, "m_metaScene", "Meta");
				Set(loader, "m_loadingCanvas", Child("Loading canvas", loader.transform).AddComponent<Canvas>());
				SceneLoader.EarlyInstance.ToString();
				BuildMeta();
				var map = Inactive("CanvasScreenMap");
				map.AddComponent<Canvas>();
				map.AddComponent<CanvasScreenHUDConfig>();
				var screens = Inactive("CanvasScreenManager").AddComponent<CanvasScreenManager>();
				Set(screens, "m_ScreenPrefabs", new AM.ScreenSystem.Screen[] { map.AddComponent<CanvasScreenMap>() });
				screens.gameObject.SetActive(true);
			});
			EngineLoop.Reset();
		}

		/// <summary>The loader's first loading done in the meta scene, its map screen idle.</summary>
		protected static void WaitForMap()
		{
			Assert.True(RunUntil(() => MetaManager.Initialized && SceneLoader.Initialized && !SceneLoader.Instance.IsLoading && SceneLoader.Instance.InMeta
				&& CanvasScreenManager.Initialized && CanvasScreenManager.Instance.Current is CanvasScreenMap
				&& CanvasScreenManager.Instance.Current.state == AM.ScreenSystem.Screen.State.Idle));
		}

		public override void Dispose()
		{
			if (m_metaScene) SceneManager.SetSceneBuilder("Meta", null);
			base.Dispose();
			// A loading screen still up when the world is cleared would leave the music held for the next test.
			AM.AudioSystem.AudioManager.HoldMusic = false;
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
			Set(show, "m_elements", new List<GameObject> { banner });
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

		[Fact]
		public void EmptyStepSlot_IsPassedOver_AndTheStepsAfterItStillRun()
		{
			var sequence = Sequence("Intro with a gap");
			LogStep(sequence, m_log, "first");
			sequence.ActionSteps.Add(null);
			LogStep(sequence, m_log, "last");
			sequence.gameObject.SetActive(true);

			Manager().CallAction(sequence);
			Assert.True(RunUntil(() => sequence.SequenceState == ActionSequence.State.Finished, 30));
			Assert.Equal(new[] { "first", "last" }, m_log);
		}

		[Fact]
		public void SpineStep_PlaysItsAnimationToItsEnd_ThenTheNextStepRuns()
		{
			var sequence = Sequence("Dragon waves");
			var dragon = Child("Dragon", sequence.transform);
			dragon.AddComponent<Spine.Unity.SkeletonAnimation>();
			var spine = dragon.AddComponent<SpineAnimator>();
			spine.Animation = "wave";
			var step = Step<ActionStepPlayable>(sequence, "wave");
			Set(step, "m_playableType", 1);
			Set(step, "m_spineAnimator", spine);
			Set(step, "m_waitForCompletion", true);
			LogStep(sequence, m_log, "after");
			sequence.gameObject.SetActive(true);

			Manager().CallAction(sequence);
			Assert.True(RunUntil(() => sequence.SequenceState == ActionSequence.State.Finished, 300));
			Assert.Equal(new[] { "after" }, m_log);
			Assert.True(spine.Progress >= 1f);
		}

		/// <summary>A reference to a meta object by its asset path, resolved through the meta manager, as the scenes hold them.</summary>
		static LazyMetaObject Lazy(string assetPath)
		{
			var lazy = ScriptableObject.CreateInstance<LazyMetaObject>();
			Set(lazy, "m_loader", ScriptableObject.CreateInstance<LazyMetaObjectLoader>());
			return Set(lazy, "m_path", assetPath);
		}

		static ActionConditionResourceCount ResourceCount(Transform parent, string resource, Operators op, int count, bool not = false)
		{
			var condition = Child(resource + " " + op + " " + count, parent).AddComponent<ActionConditionResourceCount>();
			Set(condition, "m_resourceLazy", Lazy("Assets/Resources/Meta/Base/Currencies/" + resource + ".asset"));
			Set(condition, "m_operator", op);
			Set(condition, "m_count", count);
			return Set(condition, "m_not", not);
		}

		[Fact]
		public void Sequence_WaitsForItsConditions_AResourceCountReachingItsGoal_AMissingResourceCountsAsFalse()
		{
			StartMeta();
			var coins = Find<MetaModel.MetaResource>("Res_Coins");
			var sequence = Sequence("Coin chest");
			Set(sequence, "m_conditions", new List<ActionCondition>
			{
				ResourceCount(sequence.transform, "Res_Coins", Operators.GreaterOrEqual, 1000),
				ResourceCount(sequence.transform, "Res_Coins", Operators.Equal, 1500, not: true),
				ResourceCount(sequence.transform, "Gems", Operators.Less, 1, not: true),
			});
			LogStep(sequence, m_log, "open the chest");
			sequence.gameObject.SetActive(true);

			Manager().CallAction(sequence);
			EngineLoop.RunFrames(10);
			Assert.Equal(ActionSequence.State.Waiting, sequence.SequenceState);
			coins.Count = 1500;
			EngineLoop.RunFrames(10);
			Assert.Equal(ActionSequence.State.Waiting, sequence.SequenceState);
			coins.Count = 1000;
			Assert.True(RunUntil(() => sequence.SequenceState == ActionSequence.State.Finished, 30));
			Assert.Equal(new[] { "open the chest" }, m_log);
		}
	}
}
