using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace GameHost
{
	/// <summary>
	/// Unity's part of the start: point the data folder at a folder of the start's own and the servers the game reaches
	/// at this machine (the bundle folder served on 127.0.0.1, the connection pings), load build scene 0 as the game's
	/// scene holds it (see StartScene), and run frames until the bootstrap's chain has switched scenes and the scene
	/// loader has finished the switch the first-start flow asked for. `-- --write-bundle-manifest` writes the bundle
	/// folder's manifest again instead (see BundleFolder).
	/// </summary>
	public static class Program
	{
		/// <summary>The checkout's root: the game's Resources folders lie under it, as under Unity's Assets folder.</summary>
		static string FindRoot()
		{
			var dir = new DirectoryInfo(AppContext.BaseDirectory);
			while (dir != null && !File.Exists(Path.Combine(dir.FullName, "Game.sln"))) dir = dir.Parent;
			return dir?.FullName ?? Directory.GetCurrentDirectory();
		}

		/// <summary>A development build's log settings: every channel the game declares writes to the console.</summary>
		static void EnableLogChannels()
		{
			var settings = typeof(AM.Bootstrap).Assembly.GetTypes()
				.SelectMany(t => t.GetCustomAttributes(typeof(DevelopmentChannelAttribute), false).Cast<DevelopmentChannelAttribute>())
				.Select(a => a.Name).Distinct()
				.Select(n => new DevelopmentChannelSetting { name = n, mode = DevelopmentChannelModes.ConsoleAndFile }).ToArray();
			DevelopmentBase.SetEnabledChannels(settings, null, true);
		}

		static void SetDefault(string variable, string value)
		{
			if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(variable))) Environment.SetEnvironmentVariable(variable, value);
		}

		public static int Main(string[] args)
		{
			var root = FindRoot();
			if (args.Contains("--write-bundle-manifest"))
			{
				BundleFolder.WriteManifest(BundleFolder.Path(root));
				Console.WriteLine("Wrote " + Path.Combine(BundleFolder.Path(root), AM.BundleSystem.BundleManager.BundleVersionFile));
				return 0;
			}

			SetDefault("UNITY_DATA_PATH", Path.Combine(AppContext.BaseDirectory, "data"));
			SetDefault("UNITY_ASSETS_PATH", root);
			// The connection test pings this machine (InternetManager's app property).
			SetDefault(InternetManager.PingAddressesProperty, "127.0.0.1");
			int maxFrames = args.Length > 0 ? int.Parse(args[0]) : 20000;

			using (var server = new BundleServer(BundleFolder.Path(root)))
			using (var watch = new BootWatch())
			{
				Debug.Log("[Host] Data folder " + Application.persistentDataPath + "; bundles served from " + BundleFolder.Path(root) + " at " + server.Url);
				StartScene.SetBundleUrl(server.Url);

				// The bootstrap's switch: the first scene loaded after scene 0.
				string switchedTo = null;
				SceneManager.sceneLoaded += (scene, mode) =>
				{
					Debug.Log($"[Host] Scene loaded: {scene.name} (build index {scene.buildIndex}, {scene.path})");
					if (scene.name != StartScene.Name && switchedTo == null) switchedTo = scene.name;
				};
				EnableLogChannels();
				StartScene.Register();
				EngineLoop.Reset();
				// Frames run until the bootstrap has switched scenes, then on while the scene loader is still switching to
				// the scene the first-start flow asked for.
				EngineLoop.RunUntil(() =>
				{
					watch.Check();
					return switchedTo != null && !(SceneLoader.Initialized && SceneLoader.Instance.IsLoading) || EngineLoop.HasQuit;
				}, maxFrames, 1);
				Debug.Log(switchedTo != null
					? $"[Host] Bootstrap switched to scene {switchedTo}; scene {SceneManager.GetActiveScene().name} after {Time.frameCount} frames"
					: $"[Host] No scene switch after {Time.frameCount} frames");
				if (!watch.ChainFinished) Debug.Log("[Host] The bootstrap chain did not finish");
				Application.Quit();
				return switchedTo != null && watch.ChainFinished ? 0 : 1;
			}
		}
	}
}
