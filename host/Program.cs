using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace GameHost
{
	/// <summary>
	/// Unity's part of the start: point the data folder at a folder of the start's own, load build scene 0 as the game's
	/// scene holds it (one GameObject with AM.Bootstrap and its bootstrap elements, in order), and run frames until the
	/// bootstrap has switched to the next scene.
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

		public static int Main(string[] args)
		{
			if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("UNITY_DATA_PATH")))
				Environment.SetEnvironmentVariable("UNITY_DATA_PATH", Path.Combine(AppContext.BaseDirectory, "data"));
			if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("UNITY_ASSETS_PATH")))
				Environment.SetEnvironmentVariable("UNITY_ASSETS_PATH", FindRoot());
			int maxFrames = args.Length > 0 ? int.Parse(args[0]) : 20000;

			var switched = false;
			SceneManager.sceneLoaded += (scene, mode) =>
			{
				Debug.Log($"[Host] Scene loaded: {scene.name} (build index {scene.buildIndex})");
				if (scene.buildIndex > 0) switched = true;
			};
			EnableLogChannels();
			StartScene.Register();
			EngineLoop.Reset();
			EngineLoop.RunUntil(() => switched || EngineLoop.HasQuit, maxFrames, 1);
			Debug.Log(switched ? $"[Host] Bootstrap switched to scene {SceneManager.GetActiveScene().name} after {Time.frameCount} frames" : $"[Host] No scene switch after {Time.frameCount} frames");
			Application.Quit();
			return switched ? 0 : 1;
		}
	}
}
