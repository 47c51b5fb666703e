using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using AM;
using AM.BundleSystem;
using AM.MetaSystem;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The start's boot chain (host/StartScene.cs holds the same scene 0; the test project can't see the host): the
	/// bundles the start ships (host/bundles) served on 127.0.0.1, the meta data under the Resources folders.
	/// </summary>
	public class BootChainTests : EngineTest
	{
		/// <summary>The checkout (found from this file when the build's output lies outside it).</summary>
		static readonly string Root = new[] { RepositoryRoot, SourceRoot() }.First(d => File.Exists(Path.Combine(d, "Game.sln")));
		static string SourceRoot([CallerFilePath] string file = "") { return Path.GetDirectoryName(Path.GetDirectoryName(file)); }

		readonly FolderServer m_server = new FolderServer(Path.Combine(Root, "host", "bundles"), FolderServer.FreePort());
		readonly List<string> m_log = new List<string>();

		public BootChainTests()
		{
			Environment.SetEnvironmentVariable("UNITY_ASSETS_PATH", Root);
			JsonUtility.FromJsonOverwrite("{\"m_remoteURL\": \"" + m_server.Url + "\", \"m_bundleDevelopmentBucket\": \"\"}", BundleConfig.Instance);
			Application.logMessageReceived += OnLog;
			DevelopmentBase.SetEnabledChannels(new[] { "Bootstrap", "Meta" }.Select(n => new DevelopmentChannelSetting { name = n, mode = DevelopmentChannelModes.ConsoleAndFile }).ToArray(), null);
			SceneManager.SetBuildScenes("Bootstrap");
			SceneManager.SetSceneBuilder("Bootstrap", BuildStartScene);
			EngineLoop.Reset();
		}

		void OnLog(string message, string stackTrace, LogType type) { m_log.Add(message); }

		/// <summary>Scene 0 as the start builds it, and the prefabs of the singletons that have a [StaticPrefab].</summary>
		static void BuildStartScene()
		{
			var loader = Resources.AddPrefab("Assets/Bundles/Sync/Prefabs/Singletons/(Singleton)SceneLoader").AddComponent<SceneLoader>();
			JsonUtility.FromJsonOverwrite("{\"m_syncScene\": \"Sync\", \"m_intro1Scene\": \"Intro1\", \"m_intro2Scene\": \"Intro2\"}", loader);
			Resources.AddPrefab("Assets/_Prefabs/Singletons/(Singleton)BundleContainer").AddComponent<BundleContainer>();

			Inactive("BundleManager", go => JsonUtility.FromJsonOverwrite("{\"m_onlyBuiltInBundlesMode\": false}", go.AddComponent<BundleManager>()));
			Inactive("Meta", go =>
			{
				JsonUtility.FromJsonOverwrite("{\"m_resourcesPath\": \"Assets/Resources/Meta\"}", go.AddComponent<MetaResourcesBucket>());
				go.AddComponent<MetaLocalSaveReader>();
				go.AddComponent<MetaLocalSaveWriter>();
				go.AddComponent<Meta>();
			});
			Inactive("Loading", go => { go.AddComponent<Image>(); go.AddComponent<FackLoading>(); });
			Inactive("Bootstrap", go =>
			{
				JsonUtility.FromJsonOverwrite("{\"m_nextSceneIndex\": -1}", go.AddComponent<Bootstrap>());
				go.AddComponent<RequirementsBootstrap>();
				go.AddComponent<RestartBootstrap>();
				go.AddComponent<DevelopmentBootstrap>();
				go.AddComponent<AndroidBootstrap>();
				JsonUtility.FromJsonOverwrite("{\"m_bundlesToLoad\": [\"sync\"]}", go.AddComponent<BundleBootstrap>());
				go.AddComponent<ShaderBootstrap>();
				go.AddComponent<SyncBootstrap>();
				JsonUtility.FromJsonOverwrite("{\"m_sceneName\": \"Sync\"}", go.AddComponent<LoadSceneFromBundleBoostrap>());
			});
		}

		/// <summary>A scene object whose components are set up before it wakes.</summary>
		static void Inactive(string name, Action<GameObject> setUp)
		{
			var go = new GameObject(name);
			go.SetActive(false);
			setUp(go);
			go.SetActive(true);
		}

		[Fact]
		public void BootChain_RunsEveryElement_ResumesTheFirstStartFlow_AndSwitchesToTheBundlesScene()
		{
			Assert.True(RunUntil(() => SceneManager.GetActiveScene().name == "Sync"));

			Assert.Equal("Assets/_Scenes/Sync.unity", SceneManager.GetActiveScene().path);
			// Each element started in turn (the bootstrap logs each start) and the chain ended.
			var elements = new[] { "RequirementsBootstrap", "RestartBootstrap", "DevelopmentBootstrap", "AndroidBootstrap", "BundleBootstrap", "ShaderBootstrap", "SyncBootstrap", "LoadSceneFromBundleBoostrap" };
			Assert.Equal(elements.Select(e => "Bootstrap_" + e), m_log.Where(l => l.StartsWith("Bootstrap_")));
			Assert.Contains("Finished Bootstrap", m_log);
			Assert.Contains("No meta save loaded: new game.", m_log);
			Assert.Contains(BundleManager.Instance.GetBundle("sync"), BundleContainer.Instance.Bundles);
			// The first start resumes at the first intro, which the loader is now switching to.
			Assert.Equal(MetaInitialFlowState.Intro1, MetaInitialFlow.Instance.CurrentState);
			Assert.Equal("Intro1", SceneLoader.Instance.TargetSceneName);
			Assert.Equal(0, EngineLoop.ExceptionCount);
		}

		public override void Dispose()
		{
			Application.logMessageReceived -= OnLog;
			DevelopmentBase.SetEnabledChannels(new DevelopmentChannelSetting[0], null);
			SceneManager.SetSceneBuilder("Bootstrap", null);
			m_server.Dispose();
			base.Dispose();
			AssetBundle.UnloadAllAssetBundles(true);
			Resources.Clear();
		}
	}
}
