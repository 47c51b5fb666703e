/*
 * Tests the scene loader through a subclass that exposes its protected switch and records the
 * loading-screen hooks, and through a scene component whose shared static flag decides whether a
 * freshly loaded scene still counts as loading. The constructor resets that shared state and
 * registers the build scenes and a builder that places a `SceneContent` in each scene. As a
 * result, every load and unload is logged with its scene name. `StartLoader` waits for the
 * singleton to finish its own start-up load and wipes its log, so each test sees only its own
 * calls. The tests cover the loading-screen lifecycle, priority handling, a switch requested while
 * the screen closes, and additive scenes from metadata.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using AM.SceneSystem;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
	public class SceneLoaderTests : EngineTest
	{
		/// <summary>The game's only loader is the global SceneLoader; this one opens the protected switch and logs the loading screen.</summary>
		public class TestSceneLoader : SceneLoader<TestSceneLoader>
		{
			/// <summary>
			/// Records the hook calls in order, so tests can check that "show" comes before "hide"
			/// and that each appears only once.
			/// </summary>
			public readonly List<string> Log = new List<string>();
			public float LastProgress;

			public void SwitchTo(string sceneName, int priority, object context = null) { SwitchToSceneByName(sceneName, priority, context); }

			protected override void OnShowLoading() { Log.Add("show"); }
			protected override void OnHideLoading() { Log.Add("hide"); }
			/// <summary>
			/// Keeps only the latest value, so a test reads where progress stood at the moment it
			/// looks.
			/// </summary>
			protected override void OnProgress(float progress) { LastProgress = progress; }
		}

		/// <summary>What a scene holds: an element still loading until told otherwise, and a loaded-handler.</summary>
		public class SceneContent : MonoBehaviour, ISceneLoadingElement, ISceneLoadedHandler, ISceneUnloadingHandler
		{
			/// <summary>
			/// Static because the builders create these components inside the loaded scenes, out of
			/// the test's reach; it is shared across tests, which is why the constructor clears it.
			/// </summary>
			public static readonly List<string> Log = new List<string>();
			/// <summary>
			/// Read by every instance's `IsLoading`, so flipping it holds back or releases all
			/// loading scenes at once.
			/// </summary>
			public static bool Loading;
			public bool IsLoading() { return Loading; }
			public void OnSceneLoaded() { Log.Add("loaded " + gameObject.scene.name); }
			public void OnSceneUnloading() { Log.Add("unloading " + gameObject.scene.name); }
		}

		public SceneLoaderTests()
		{
			SceneContent.Log.Clear();
			SceneContent.Loading = false;
			SceneManager.SetBuildScenes("Boot", "Meta", "Gameplay", "Hud");
			foreach (var name in new[] { "Meta", "Gameplay", "Hud" })
			{
				// Gives each builder closure its own scene name to use when it names its content
				// object.
				var scene = name;
				SceneManager.SetSceneBuilder(scene, () => new GameObject(scene + " content").AddComponent<SceneContent>());
			}
		}

		static TestSceneLoader StartLoader()
		{
			var loader = TestSceneLoader.EarlyInstance;
			// `RunUntil` drives frames until the condition holds, and the assert fails if it never
			// does.
			Assert.True(RunUntil(() => TestSceneLoader.Initialized && !loader.IsLoading));
			// Drops the "show"/"hide" entries left by the loader's start-up load.
			loader.Log.Clear();
			return loader;
		}

		[Fact]
		public void SwitchScene_ShowsLoadingUntilTheNewScenesElementsAreDone()
		{
			var loader = StartLoader();
			int ended = 0;
			Action onEnd = () => ended++;
			// The event is static, so the `finally` unsubscribes to keep this counter from seeing
			// other tests' loads.
			TestSceneLoader.EndLoading += onEnd;
			try
			{
				// Placed in the scene that is active now, named Scene0 per the assert below, so
				// leaving it logs "unloading Scene0".
				new GameObject("old content").AddComponent<SceneContent>();
				// Keeps Meta's element loading, so the screen must stay in `Shown` after the scene
				// itself is active.
				SceneContent.Loading = true;
				loader.SwitchTo("Meta", 0, "to meta");

				Assert.True(RunUntil(() => loader.State == LoadingState.Shown));
				Assert.Equal("Meta", SceneManager.GetActiveScene().name);
				Assert.Equal("to meta", loader.Context);
				Assert.Equal(new[] { "unloading Scene0" }, SceneContent.Log);
				Assert.Equal(new[] { "show" }, loader.Log);
				EngineLoop.RunFrames(30);
				// After 30 frames, progress must have climbed to 0.88–0.95 but stopped short of 1
				// while an element still loads.
				Assert.InRange(loader.LastProgress, 0.88f, 0.95f);

				// Releasing the element lets the load finish: "loaded Meta", the hide hook,
				// progress 1, a null state and one `EndLoading`.
				SceneContent.Loading = false;
				Assert.True(RunUntil(() => !loader.IsLoading));
				Assert.Equal(new[] { "unloading Scene0", "loaded Meta" }, SceneContent.Log);
				Assert.Equal(new[] { "show", "hide" }, loader.Log);
				Assert.Equal(1f, loader.LastProgress);
				Assert.Null(loader.State);
				Assert.Equal(1, ended);
			}
			finally { TestSceneLoader.EndLoading -= onEnd; }
		}

		[Fact]
		public void SwitchScene_LowerPriorityIsDroppedAndHigherReplacesThePendingTarget()
		{
			var loader = StartLoader();
			var loaded = new List<string>();
			Action<Scene, LoadSceneMode> onLoaded = (s, m) => loaded.Add(s.name);
			SceneManager.sceneLoaded += onLoaded;
			try
			{
				// Meta at priority 1 becomes pending. Hud at priority 0 is dropped. Gameplay at
				// priority 2 replaces Meta, so only Gameplay loads, with context "game".
				loader.SwitchTo("Meta", 1);
				loader.SwitchTo("Hud", 0);
				loader.SwitchTo("Gameplay", 2, "game");

				Assert.True(RunUntil(() => !loader.IsLoading));
				Assert.Equal(new[] { "Gameplay" }, loaded);
				Assert.Equal("game", loader.Context);
				Assert.False(loader.SwitchPending);
			}
			finally { SceneManager.sceneLoaded -= onLoaded; }
		}

		[Fact]
		public void SwitchScene_RequestedWhileTheLoadingScreenCloses_IsStillCarriedOut()
		{
			var loader = StartLoader();
			loader.SwitchTo("Meta", 0);
			Assert.True(RunUntil(() => loader.State == LoadingState.Finalizing));

			// This request arrives while the first switch is in `Finalizing`, and it must still be
			// carried out.
			loader.SwitchTo("Gameplay", 0);
			// The longer limit of 10000 covers two loads back to back.
			Assert.True(RunUntil(() => !loader.IsLoading && !loader.SwitchPending, 10000));
			Assert.Equal("Gameplay", SceneManager.GetActiveScene().name);
		}

		[Fact]
		public void SwitchScene_LoadsMetadataAdditiveScenesAndRejectsUnknownOnes()
		{
			var loader = StartLoader();
			var metadata = new[] { new SceneMetadata { SceneName = "Gameplay", AdditiveScenes = new[] { "Hud" } }, new SceneMetadata { SceneName = "Meta", AdditiveScenes = new[] { "Missing" } } };
			// Injects the private metadata field by reflection.
			typeof(SceneLoader<TestSceneLoader>).GetField("m_scenesMetadata", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(loader, metadata);

			// Meta names the additive scene "Missing", which is not a build scene, and "Nowhere"
			// is unknown. Both throw and leave nothing pending or loading.
			Assert.Throws<ArgumentException>(() => loader.SwitchTo("Meta", 0));
			Assert.Throws<ArgumentException>(() => loader.SwitchTo("Nowhere", 0));
			Assert.False(loader.SwitchPending);
			Assert.False(loader.IsLoading);

			loader.SwitchTo("Gameplay", 0);
			Assert.True(RunUntil(() => !loader.IsLoading));
			Assert.Equal("Gameplay", SceneManager.GetActiveScene().name);
			Assert.True(SceneManager.GetSceneByName("Hud").isLoaded);
			// Keeps only the "loaded" entries: the main scene comes before its additive scene.
			Assert.Equal(new[] { "loaded Gameplay", "loaded Hud" }, SceneContent.Log.FindAll(l => l.StartsWith("loaded")));
		}
	}
}
