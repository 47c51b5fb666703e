using System;
using System.Linq;
using System.Reflection;
using AM;
using AM.MetaSystem;
using AM.WindowSystem;
using LandaBex;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The game as its scenes hold it, for the meta features: build scene 0 "Start" holds the 014 Meta (its resources
	/// bucket on the game's data, the save reader and writer) and the SceneLoader prefab; the "Meta" scene holds the
	/// CanvasScreenManager with its screens (map first, menu); "Gameplay", the intros and "Empty" load empty (their
	/// content is not written).
	/// </summary>
	public abstract class MetaFeaturesTest : EngineTest
	{
		public const string MetaResourcesPath = "Assets/Resources/Meta";

		protected MetaFeaturesTest()
		{
			Billing.Reset();
			lock (s_log) s_log.Clear();
			// The bundles' manifest as a build ships it in StreamingAssets: this build's scenes are in no bundle.
			var bundles = System.IO.Path.Combine(Application.streamingAssetsPath, "Bundles");
			System.IO.Directory.CreateDirectory(bundles);
			using (var file = System.IO.File.Create(System.IO.Path.Combine(bundles, "_version.resource")))
			using (var zip = new System.IO.Compression.GZipStream(file, System.IO.Compression.CompressionMode.Compress))
			using (var writer = new System.IO.StreamWriter(zip))
				writer.Write("{\"_archive_version\":{\"major\":2,\"minor\":0,\"patch\":0},\"bundles\":{}}");
			ForgetStaticHandlers();
			SceneManager.SetBuildScenes("Start", "Meta", "Gameplay", "Intro1", "Intro2", "Empty");
			SceneManager.SetSceneBuilder("Start", BuildStartScene);
			SceneManager.SetSceneBuilder("Meta", BuildMetaScene);
			SceneManager.SetSceneBuilder("Gameplay", BuildGameplayScene);
			EngineLoop.Reset();
		}

		public override void Dispose()
		{
			SceneManager.SetSceneBuilder("Start", null);
			SceneManager.SetSceneBuilder("Meta", null);
			SceneManager.SetSceneBuilder("Gameplay", null);
			Billing.Reset();
			MetaTimeManagerOffset(TimeSpan.Zero);
			base.Dispose();
			ForgetStaticHandlers();
			Resources.Clear();
		}

		/// <summary>
		/// A fresh world's statics: the level and loading events that meta objects and singletons of an earlier test's
		/// world still listen to (the game's own objects live as long as the app and let go on its restart).
		/// </summary>
		static void ForgetStaticHandlers()
		{
			foreach (var name in new[] { "LevelWon", "LevelLost", "LevelBegin" })
				typeof(MetaMatch3Level).GetField(name, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
			typeof(AM.SceneSystem.SceneLoader<SceneLoader>).GetField("EndLoading", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
		}


		static void MetaTimeManagerOffset(TimeSpan offset)
		{
			if (MetaTimeManager.Initialized) MetaTimeManager.Instance.cheatOffset = offset;
		}

		static void BuildStartScene()
		{
			var loader = Prefab<SceneLoader>();
			Set(loader, "{\"m_bootstrapScene\": \"Start\", \"m_syncScene\": \"Sync\", \"m_metaScene\": \"Meta\", \"m_gameplayScene\": \"Gameplay\", " +
				"\"m_intro1Scene\": \"Intro1\", \"m_intro2Scene\": \"Intro2\", \"m_emptyScene\": \"Empty\"}");
			var canvas = new GameObject("LoadingCanvas");
			canvas.transform.SetParent(loader.transform, false);
			canvas.SetActive(false);
			SetField(loader, "m_loadingCanvas", canvas.AddComponent<Canvas>());

			new GameObject("BundleManager").AddComponent<AM.BundleSystem.BundleManager>();

			var meta = new GameObject("Meta");
			meta.SetActive(false);
			Set(meta.AddComponent<MetaResourcesBucket>(), "{\"m_resourcesPath\": \"" + MetaResourcesPath + "\"}");
			meta.AddComponent<MetaLocalSaveReader>();
			meta.AddComponent<MetaLocalSaveWriter>();
			meta.AddComponent<Meta>();
			meta.SetActive(true);
			// The controllers the meta carries, woken after the Meta they wait for.
			new GameObject("MetaControllers").AddComponent<MetaControllers>();
			new GameObject("ProductsController").AddComponent<ProductsController>();
		}

		static void BuildMetaScene()
		{
			var screens = new GameObject("CanvasScreenManager");
			screens.SetActive(false);
			var manager = screens.AddComponent<CanvasScreenManager>();
			SetField(manager, "m_ScreenPrefabs", new AM.ScreenSystem.Screen[] { ScreenPrefab<CanvasScreenMap>(), ScreenPrefab<CanvasScreenMenu>() });
			screens.SetActive(true);
		}

		/// <summary>The gameplay scene's screens (its board is not written): the gameplay screen the board reports to.</summary>
		static void BuildGameplayScene()
		{
			var screens = new GameObject("CanvasScreenManager");
			screens.SetActive(false);
			var go = new GameObject("Screen_Match3Gameplay");
			go.SetActive(false);
			go.AddComponent<Canvas>();
			go.AddComponent<CanvasScreenMatch3HUDConfig>();
			go.AddComponent<CanvasScreenMatch3Gameplay>();
			SetField(screens.AddComponent<CanvasScreenManager>(), "m_ScreenPrefabs", new AM.ScreenSystem.Screen[] { go.GetComponent<CanvasScreenMatch3Gameplay>() });
			screens.SetActive(true);
		}

		/// <summary>The level windows as their prefabs hold them: the explore button, the summary's continue button.</summary>
		protected static void LevelPrefabs()
		{
			var explore = WindowPrefab<MetaWindow_LevelExplore>();
			SetField(explore.AddComponent<MetaWindow_LevelExplore>(), "m_exploreButton", Part<Button>(explore, "Play"));
			var summary = WindowPrefab<MetaWindow_Match3Summary>();
			SetField(summary.AddComponent<MetaWindow_Match3Summary>(), "m_continueButton", Part<Button>(summary, "Continue"));
		}

		protected static MetaWindow_LevelExplore OpenLevel(MetaMatch3Level level)
		{
			var window = Open<MetaWindow_LevelExplore>(level);
			Assert.Same(level, window.LevelToExplore);
			window.GetComponentInChildren<Button>().onClick.Invoke();
			return window;
		}

		protected static CanvasScreenMatch3Gameplay InGameplay()
		{
			Assert.True(RunUntil(() => SceneLoader.Instance.InGameplay && !SceneLoader.Instance.IsLoading && CanvasScreenManager.Initialized
				&& CanvasScreenManager.Instance.Current is CanvasScreenMatch3Gameplay), Log());
			return (CanvasScreenMatch3Gameplay)CanvasScreenManager.Instance.Current;
		}

		static T ScreenPrefab<T>() where T : CanvasScreen
		{
			var go = new GameObject(typeof(T).Name);
			go.SetActive(false);
			go.AddComponent<Canvas>();
			go.AddComponent<CanvasScreenHUDConfig>();
			return go.AddComponent<T>();
		}

		/// <summary>A prefab asset holding T, registered under T's [StaticPrefab] path.</summary>
		protected static T Prefab<T>() where T : Component
		{
			var attribute = (StaticPrefabAttribute)Attribute.GetCustomAttribute(typeof(T), typeof(StaticPrefabAttribute));
			return Resources.AddPrefab(ResourcesHelper.ToResourcePath(attribute.PrefabPath)).AddComponent<T>();
		}

		/// <summary>A window prefab under T's [StaticPrefab] path: its root, to which Part adds the parts it holds.</summary>
		protected static GameObject WindowPrefab<T>() where T : Component
		{
			var attribute = (StaticPrefabAttribute)Attribute.GetCustomAttribute(typeof(T), typeof(StaticPrefabAttribute));
			return Resources.AddPrefab(ResourcesHelper.ToResourcePath(attribute.PrefabPath));
		}

		/// <summary>A child of the prefab holding a C (a button, toggle, input field …).</summary>
		protected static C Part<C>(GameObject prefab, string name) where C : Component
		{
			var go = new GameObject(name);
			go.transform.SetParent(prefab.transform, false);
			return go.AddComponent<C>();
		}

		protected static void Set(UnityEngine.Object target, string json) { JsonUtility.FromJsonOverwrite(json, target); }

		protected static void SetField(object target, string name, object value) { FieldOf(target, name).SetValue(target, value); }

		protected static object GetField(object target, string name) { return FieldOf(target, name).GetValue(target); }

		/// <summary>The meta data loaded, then the map: the loader switched to the Meta scene and its map screen idle.</summary>
		protected static void StartOnMap()
		{
			_ = SceneLoader.EarlyInstance;
			Assert.True(RunUntil(() => Meta.Initialized && SceneLoader.Initialized && !SceneLoader.Instance.IsLoading && AM.BundleSystem.BundleManager.Initialized), "meta " + Meta.Initialized + " loader " + SceneLoader.Initialized + Log());
			SceneLoader.Instance.SwitchToMeta(SceneLoader.Priority.Default, null);
			Assert.True(RunUntil(() => SceneLoader.Instance.InMeta && !SceneLoader.Instance.IsLoading && CanvasScreenManager.Initialized
				&& CanvasScreenManager.Instance.Current is CanvasScreenMap && CanvasScreenManager.Instance.Current.state == AM.ScreenSystem.Screen.State.Idle
				&& WindowManager.Initialized), "scene " + SceneManager.GetActiveScene().name + Log());
		}

		static readonly System.Collections.Generic.List<string> s_log = new System.Collections.Generic.List<string>();
		static MetaFeaturesTest() { Application.logMessageReceived += (m, st, t) => { if (t != LogType.Log) lock (s_log) s_log.Add(t + ": " + m); }; }
		protected static string Log() { lock (s_log) return "\n" + string.Join("\n", s_log.Skip(Math.Max(0, s_log.Count - 30))); }

		protected static T Find<T>(string metaID) where T : MetaObject
		{
			return Meta.Instance.FindObjects<T>().Single(o => o.MetaID == metaID);
		}

		protected static T Open<T>(object context = null) where T : Window
		{
			var window = WindowManager.Instance.OpenWindow<T>(context);
			Assert.True(RunUntil(() => window.state == Window.State.Opened));
			return window;
		}

		protected static void RunSeconds(float seconds) { EngineLoop.RunFrames((int)Math.Ceiling(seconds / EngineLoop.FrameTime) + 1); }
	}
}
