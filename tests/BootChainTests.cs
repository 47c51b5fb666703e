using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
	/// The start's boot chain as the start builds it (host/StartScene.cs): the bundles the start ships (host/bundles) served
	/// on 127.0.0.1, the meta data under the Resources folders.
	/// </summary>
	public class BootChainTests : EngineTest
	{
		readonly GameHost.BundleServer m_server = new GameHost.BundleServer(Path.Combine(RepositoryRoot, "host", "bundles"));
		readonly List<string> m_log = new List<string>();

		public BootChainTests()
		{
			GameHost.StartScene.SetBundleUrl(m_server.Url);
			Application.logMessageReceived += OnLog;
			DevelopmentBase.SetEnabledChannels(new[] { "Bootstrap", "Meta" }.Select(n => new DevelopmentChannelSetting { name = n, mode = DevelopmentChannelModes.ConsoleAndFile }).ToArray(), null);
			GameHost.StartScene.Register();
			EngineLoop.Reset();
		}

		void OnLog(string message, string stackTrace, LogType type) { m_log.Add(message); }

		[Fact]
		public void BootChain_RunsEveryElement_ResumesTheFirstStartFlow_AndSwitchesToTheBundlesScene()
		{
			Assert.True(RunUntil(() => SceneManager.GetActiveScene().name == "Sync" && AM.LocaleSystem.LocaleSystem.Initialized));

			Assert.Equal("Assets/_Scenes/Sync.unity", SceneManager.GetActiveScene().path);
			// Each element started in turn (the bootstrap logs each start) and the chain ended.
			var elements = new[] { "RequirementsBootstrap", "RestartBootstrap", "DevelopmentBootstrap", "AndroidBootstrap", "BundleBootstrap", "ShaderBootstrap", "LoadSceneFromBundleBoostrap", "SyncBootstrap" };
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
			SceneManager.SetSceneBuilder("Sync", null);
			m_server.Dispose();
			base.Dispose();
			AssetBundle.UnloadAllAssetBundles(true);
			Resources.Clear();
		}
	}
}
