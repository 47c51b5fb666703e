using System.Reflection;
using AM;
using AM.BundleSystem;
using AM.MetaSystem;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace GameHost
{
	/// <summary>
	/// Build scene 0 as the game's scene holds it, and the prefabs its singletons are made from (Unity's, not written:
	/// assembled here with their real components and serialized values).
	/// Scene 0 "Bootstrap": one GameObject with AM.Bootstrap and its elements in the order their code implies, the
	/// loading bar (FackLoading) that LoadSceneFromBundleBoostrap fills, and the singletons that have no [StaticPrefab]
	/// but are set up by the scene (BundleManager with remote manifests allowed, Meta with its bucket and save).
	/// </summary>
	public static class StartScene
	{
		public const string Name = "Bootstrap";
		/// <summary>The scene LoadSceneFromBundleBoostrap loads from the bundles; the "sync" bundle holds it.</summary>
		public const string SyncScene = "Sync";
		public const string SyncBundle = "sync";
		/// <summary>Where MetaResourcesBucket reads the meta objects (Resources folders' "Meta").</summary>
		public const string MetaResourcesPath = "Assets/Resources/Meta";

		/// <summary>Registers scene 0: the build settings hold only it.</summary>
		public static void Register()
		{
			SceneManager.SetBuildScenes(Name);
			SceneManager.SetSceneBuilder(Name, Build);
			SceneManager.SetSceneBuilder(SyncScene, BuildSync);
		}

		/// <summary>Points the bundle setting at a bundle folder served at url.</summary>
		public static void SetBundleUrl(string url)
		{
			JsonUtility.FromJsonOverwrite("{\"m_remoteURL\": \"" + url + "\", \"m_bundleDevelopmentBucket\": \"\", \"m_bundleShippingBucket\": \"\"}", BundleConfig.Instance);
		}

		/// <summary>
		/// The bundle's Sync scene as its scripts imply: its own Bootstrap running SyncBootstrap (an ISceneUnloadingElement,
		/// so the loader's unloading of this scene waits for it), and the Sync component, whose OnSceneLoaded (from the
		/// SceneLoader's first pass) waits for the core systems, bringing them up.
		/// </summary>
		static void BuildSync()
		{
			var go = Inactive("Bootstrap");
			Set(go.AddComponent<Bootstrap>(), "{\"m_nextSceneIndex\": -1}");
			go.AddComponent<SyncBootstrap>();
			go.SetActive(true);
			new GameObject("Sync", typeof(Sync));
		}

		static void Build()
		{
			// The project's prefabs are there before the first scene's scripts wake (added again when the scene reloads).
			AddPrefabs();

			// The singletons the scene sets up itself; each moves to the persistent container when it wakes.
			var bundles = Inactive("BundleManager");
			Set(bundles.AddComponent<BundleManager>(), "{\"m_onlyBuiltInBundlesMode\": false}");
			bundles.SetActive(true);

			var meta = Inactive("Meta");
			Set(meta.AddComponent<MetaResourcesBucket>(), "{\"m_resourcesPath\": \"" + MetaResourcesPath + "\"}");
			// The save readers in the order MetaManager tries them: the legacy tools converter only reads (it never
			// loads, so it comes first), then the save this game writes, then the previous game's save.
			meta.AddComponent<MetaLegacyObjectsSaveConverter>();
			meta.AddComponent<MetaLocalSaveReader>();
			meta.AddComponent<MetaLegacySaveReader>();
			meta.AddComponent<MetaLocalSaveWriter>();
			meta.AddComponent<Meta>();
			meta.SetActive(true);

			var loading = Inactive("Loading");
			loading.AddComponent<Image>();
			loading.AddComponent<FackLoading>();
			loading.SetActive(true);

			var go = Inactive("Bootstrap");
			// LoadSceneFromBundleBoostrap switches to the bundle's scene: the bootstrap's own switch by build index is off.
			Set(go.AddComponent<Bootstrap>(), "{\"m_nextSceneIndex\": -1}");
			go.AddComponent<RequirementsBootstrap>();
			go.AddComponent<RestartBootstrap>();
			go.AddComponent<DevelopmentBootstrap>();
			go.AddComponent<AndroidBootstrap>();
			Set(go.AddComponent<BundleBootstrap>(), "{\"m_bundlesToLoad\": [\"" + SyncBundle + "\"]}");
			go.AddComponent<ShaderBootstrap>();
			// Last: its scene load replaces this scene; the chain goes on in the Sync scene (SyncBootstrap).
			Set(go.AddComponent<LoadSceneFromBundleBoostrap>(), "{\"m_sceneName\": \"" + SyncScene + "\"}");
			go.SetActive(true);
		}

		/// <summary>The prefabs named by the singletons' [StaticPrefab], under the resources path the code asks for.</summary>
		static void AddPrefabs()
		{
			Prefab<BundleContainer>();

			var loader = Prefab<SceneLoader>();
			Set(loader, "{\"m_bootstrapScene\": \"" + Name + "\", \"m_syncScene\": \"" + SyncScene + "\", \"m_metaScene\": \"Meta\", \"m_gameplayScene\": \"Gameplay\", " +
				"\"m_intro1Scene\": \"Intro1\", \"m_intro2Scene\": \"Intro2\", \"m_emptyScene\": \"Empty\"}");
			var canvas = new GameObject("LoadingCanvas");
			canvas.transform.SetParent(loader.transform, false);
			canvas.SetActive(false);
			SetField(loader, "m_loadingCanvas", canvas.AddComponent<Canvas>());
		}

		/// <summary>A prefab asset holding T, registered under T's [StaticPrefab] path.</summary>
		static T Prefab<T>() where T : Component
		{
			var attribute = (StaticPrefabAttribute)System.Attribute.GetCustomAttribute(typeof(T), typeof(StaticPrefabAttribute));
			return Resources.AddPrefab(ResourcesHelper.ToResourcePath(attribute.PrefabPath)).AddComponent<T>();
		}

		static GameObject Inactive(string name)
		{
			var go = new GameObject(name);
			go.SetActive(false);
			return go;
		}

		static void Set(Object target, string json) { JsonUtility.FromJsonOverwrite(json, target); }

		static void SetField(object target, string name, object value)
		{
			for (var t = target.GetType(); t != null; t = t.BaseType)
			{
				var field = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
				if (field == null) continue;
				field.SetValue(target, value);
				return;
			}
			throw new System.MissingFieldException(target.GetType().Name, name);
		}
	}
}
