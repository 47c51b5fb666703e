using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine stand-in is one static world, as Unity's is: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	/// <summary>Base of tests that run the game on the engine stand-in: a fresh world and data folder per test.</summary>
	public abstract class EngineTest : IDisposable
	{
		protected readonly string DataPath;

		protected EngineTest()
		{
			DataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(DataPath);
			Environment.SetEnvironmentVariable("UNITY_DATA_PATH", DataPath);
			Environment.SetEnvironmentVariable("UNITY_ASSETS_PATH", RepositoryRoot);
			PlayerPrefs.Reload();
			Resources.Clear();
			UnityEngine.SceneManagement.SceneManager.SetBuildScenes();
			EngineLoop.Reset();
			// Static game state lives as long as the process; each test starts like a fresh launch.
			AM.AudioSystem.AudioManager.HoldMusic = false;
			typeof(AM.Singleton).GetField("s_IsApplicationQuiting", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, false);
		}

		/// <summary>The checkout's root: the game's Resources folders are found under it, as Unity finds them under Assets.</summary>
		public static readonly string RepositoryRoot = FindRoot();
		static string FindRoot([System.Runtime.CompilerServices.CallerFilePath] string sourceFile = "")
		{
			var dir = new DirectoryInfo(AppContext.BaseDirectory);
			while (dir != null && !File.Exists(Path.Combine(dir.FullName, "Game.sln"))) dir = dir.Parent;
			return dir?.FullName ?? Path.GetDirectoryName(Path.GetDirectoryName(sourceFile));
		}

		/// <summary>A component's field as the inspector sets it (private ones too), looked up through its base classes.</summary>
		public static System.Reflection.FieldInfo FieldOf(object target, string name)
		{
			for (var t = target.GetType(); t != null; t = t.BaseType)
			{
				var field = t.GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
				if (field != null) return field;
			}
			throw new MissingFieldException(target.GetType().Name, name);
		}

		/// <summary>
		/// A view V of the game on an object of its own with a Button, as a HUD or a window prefab (parent) holds it: its
		/// button field set to that button (or an array of it), showing the given meta object (its MetaObjectProvider's).
		/// Outside a prefab it is started, so its button is wired, before this returns.
		/// </summary>
		public static UnityEngine.UI.Button ViewButton<V>(string buttonField, AM.MetaSystem.MetaObject shown = null, Transform parent = null) where V : AM.MetaSystem.MetaView
		{
			var go = new GameObject(typeof(V).Name, typeof(RectTransform));
			go.SetActive(false);
			if (parent != null) go.transform.SetParent(parent, false);
			if (shown != null)
			{
				var provider = go.AddComponent<AM.MetaSystem.MetaObjectProvider>();
				FieldOf(provider, "m_initialObject").SetValue(provider, shown);
			}
			var button = go.AddComponent<UnityEngine.UI.Button>();
			var view = go.AddComponent<V>();
			var field = FieldOf(view, buttonField);
			field.SetValue(view, field.FieldType.IsArray ? new[] { button } : (object)button);
			go.SetActive(true);
			if (parent == null) EngineLoop.Frame();
			return button;
		}

		protected static bool RunUntil(Func<bool> condition, int maxFrames = 3000) { return EngineLoop.RunUntil(condition, maxFrames, 1); }

		public virtual void Dispose()
		{
			EngineLoop.Reset();
			try { Directory.Delete(DataPath, true); } catch (IOException) { }
		}
	}
}
