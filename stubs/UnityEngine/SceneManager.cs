// Stand-in for Unity's SceneManagement: scenes by build index and name, load/unload (async completes on a later frame),
// sceneLoaded. Scenes are not written: a scene loads the objects its registered builder makes, or loads empty.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }
	public enum LocalPhysicsMode { None, Physics2D, Physics3D }
	public struct LoadSceneParameters
	{
		public LoadSceneMode loadSceneMode; public LocalPhysicsMode localPhysicsMode;
		public LoadSceneParameters(LoadSceneMode mode) { loadSceneMode = mode; localPhysicsMode = LocalPhysicsMode.None; }
	}

	internal sealed class SceneData
	{
		public int m_handle; public string m_name; public string m_path; public int m_buildIndex; public bool m_loaded;
		public readonly List<GameObject> m_roots = new List<GameObject>();
	}

	public struct Scene : IEquatable<Scene>
	{
		readonly int m_Handle;
		internal Scene(int handle) { m_Handle = handle; }
		internal SceneData Data { get { return SceneManager.Get(m_Handle); } }
		public int handle { get { return m_Handle; } }
		public bool IsValid() { return Data != null; }
		public string name { get { return Data?.m_name; } set { if (Data != null) Data.m_name = value; } }
		public string path { get { return Data?.m_path ?? ""; } }
		public int buildIndex { get { return Data?.m_buildIndex ?? -1; } }
		public bool isLoaded { get { return Data != null && Data.m_loaded; } }
		/// <summary>
		/// Always false here, unlike Unity, which reports unsaved changes in the editor.
		/// </summary>
		public bool isDirty { get { return false; } }
		public int rootCount { get { return Data?.m_roots.Count ?? 0; } }
		public GameObject[] GetRootGameObjects() { return Data?.m_roots.ToArray() ?? new GameObject[0]; }
		public void GetRootGameObjects(List<GameObject> roots) { roots.Clear(); roots.AddRange(GetRootGameObjects()); }
		public static bool operator ==(Scene a, Scene b) { return a.m_Handle == b.m_Handle; }
		public static bool operator !=(Scene a, Scene b) { return a.m_Handle != b.m_Handle; }
		public bool Equals(Scene other) { return m_Handle == other.m_Handle; }
		public override bool Equals(object o) { return o is Scene s && s.m_Handle == m_Handle; }
		public override int GetHashCode() { return m_Handle; }
	}

	public static class SceneManager
	{
		static readonly List<SceneData> s_scenes = new List<SceneData>();
		static readonly SceneData s_dontDestroy = new SceneData { m_handle = -1, m_name = "DontDestroyOnLoad", m_buildIndex = -1, m_loaded = true };
		static readonly List<string> s_buildScenes = new List<string>();
		static readonly Dictionary<string, Action> s_builders = new Dictionary<string, Action>();
		static int s_nextHandle = 1;
		static SceneData s_active;
		static SceneData s_building;

		public static event Action<Scene, LoadSceneMode> sceneLoaded;
		public static event Action<Scene> sceneUnloaded;
		public static event Action<Scene, Scene> activeSceneChanged;

		/// <summary>Stand-in only: the build settings' scene list (names by build index).</summary>
		public static void SetBuildScenes(params string[] names) { s_buildScenes.Clear(); s_buildScenes.AddRange(names); }
		/// <summary>Stand-in only: what a scene holds, made when the scene loads (scenes themselves are not written).</summary>
		public static void SetSceneBuilder(string name, Action build) { if (build == null) s_builders.Remove(name); else s_builders[name] = build; }

		internal static SceneData Get(int handle) { return handle == -1 ? s_dontDestroy : s_scenes.FirstOrDefault(s => s.m_handle == handle); }
		internal static IEnumerable<SceneData> AllSceneData() { return s_scenes.Concat(new[] { s_dontDestroy }); }
		internal static void ResetScenes() { s_scenes.Clear(); s_dontDestroy.m_roots.Clear(); s_active = null; s_building = null; }

		internal static void AddRoot(GameObject go)
		{
			var scene = s_building ?? s_active;
			if (scene == null) { LoadSceneNow(0, LoadSceneMode.Single); scene = s_active; }
			go.m_scene = scene.m_handle;
			if (!scene.m_roots.Contains(go)) scene.m_roots.Add(go);
		}
		internal static void RemoveRoot(GameObject go) { Get(go.m_scene)?.m_roots.Remove(go); }
		internal static void MoveToDontDestroyOnLoad(GameObject go)
		{
			RemoveRoot(go); go.m_scene = -1;
			if (!s_dontDestroy.m_roots.Contains(go)) s_dontDestroy.m_roots.Add(go);
		}

		public static int sceneCount { get { return s_scenes.Count; } }
		/// <summary>
		/// Never below 1 here, even with no build scenes, whereas Unity returns the real count,
		/// which can be 0.
		/// </summary>
		public static int sceneCountInBuildSettings { get { return Math.Max(1, s_buildScenes.Count); } }
		public static Scene GetActiveScene() { return new Scene(s_active?.m_handle ?? 0); }
		public static bool SetActiveScene(Scene scene)
		{
			var data = scene.Data;
			if (data == null || !data.m_loaded || data == s_dontDestroy) return false;
			var old = GetActiveScene();
			s_active = data;
			if (old != scene) activeSceneChanged?.Invoke(old, scene);
			return true;
		}
		public static Scene GetSceneAt(int index) { return new Scene(s_scenes[index].m_handle); }
		public static Scene GetSceneByName(string name) { return new Scene(s_scenes.FirstOrDefault(s => s.m_name == name)?.m_handle ?? 0); }
		public static Scene GetSceneByPath(string path) { return new Scene(s_scenes.FirstOrDefault(s => s.m_path == path)?.m_handle ?? 0); }
		public static Scene GetSceneByBuildIndex(int index) { return new Scene(s_scenes.FirstOrDefault(s => s.m_buildIndex == index)?.m_handle ?? 0); }
		public static Scene CreateScene(string name)
		{
			var data = new SceneData { m_handle = s_nextHandle++, m_name = name, m_path = "", m_buildIndex = -1, m_loaded = true };
			s_scenes.Add(data);
			return new Scene(data.m_handle);
		}
		public static void MoveGameObjectToScene(GameObject go, Scene scene)
		{
			RemoveRoot(go); go.m_scene = scene.handle; scene.Data.m_roots.Add(go);
		}

		static string NameOf(int buildIndex) { return buildIndex < s_buildScenes.Count ? s_buildScenes[buildIndex] : "Scene" + buildIndex; }
		internal static string BuildScenePath(int buildIndex) { return buildIndex >= 0 && buildIndex < sceneCountInBuildSettings ? "Assets/Scenes/" + NameOf(buildIndex) + ".unity" : ""; }
		static string BaseName(string nameOrPath)
		{
			var n = nameOrPath.Replace('\\', '/');
			n = n.Substring(n.LastIndexOf('/') + 1);
			return n.EndsWith(".unity") ? n.Substring(0, n.Length - 6) : n;
		}

		public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) { LoadSceneAsync(sceneBuildIndex, mode); }
		public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) { LoadSceneAsync(sceneName, mode); }
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
		{
			var op = new AsyncOperation();
			// An index outside the build list still loads an empty scene here (named "Scene" plus
			// the index), while Unity logs an error and loads nothing.
			EngineLoop.QueueOperation(op, () => LoadSceneNow(sceneBuildIndex, mode));
			return op;
		}
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
		{
			// A name missing from the build list gives index -1 yet still loads a scene of that
			// name here, whereas Unity logs an error and returns null.
			int index = s_buildScenes.FindIndex(n => n == BaseName(sceneName));
			var op = new AsyncOperation();
			EngineLoop.QueueOperation(op, () => LoadSceneNow(index, mode, BaseName(sceneName), sceneName));
			return op;
		}
		/// <summary>
		/// The local physics mode is dropped in this stub, while Unity gives the loaded scene its
		/// own physics scene.
		/// </summary>
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneParameters parameters) { return LoadSceneAsync(sceneName, parameters.loadSceneMode); }
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneParameters parameters) { return LoadSceneAsync(sceneBuildIndex, parameters.loadSceneMode); }

		internal static void LoadSceneNow(int buildIndex, LoadSceneMode mode, string name = null, string path = null)
		{
			if (mode == LoadSceneMode.Single)
				foreach (var old in s_scenes.ToList()) UnloadNow(old);
			name = name ?? NameOf(buildIndex);
			var data = new SceneData { m_handle = s_nextHandle++, m_name = name, m_path = path ?? "Assets/Scenes/" + name + ".unity", m_buildIndex = buildIndex };
			s_scenes.Add(data);
			var scene = new Scene(data.m_handle);
			var previousActive = s_active;
			if (mode == LoadSceneMode.Single || s_active == null) s_active = data;
			var previousBuilding = s_building;
			s_building = data;
			try { if (s_builders.TryGetValue(name, out var build)) build(); }
			finally { s_building = previousBuilding; }
			data.m_loaded = true;
			if (s_active == data && previousActive != data) activeSceneChanged?.Invoke(new Scene(previousActive?.m_handle ?? 0), scene);
			sceneLoaded?.Invoke(scene, mode);
		}

		static void UnloadNow(SceneData data)
		{
			foreach (var root in data.m_roots.ToList()) EngineLoop.DestroyNow(root);
			data.m_loaded = false;
			s_scenes.Remove(data);
			if (s_active == data) s_active = s_scenes.FirstOrDefault();
			sceneUnloaded?.Invoke(new Scene(data.m_handle));
		}

		public static AsyncOperation UnloadSceneAsync(Scene scene)
		{
			var data = scene.Data;
			if (data == null || !s_scenes.Contains(data)) { Debug.LogError("Scene to unload is invalid"); return null; }
			if (s_scenes.Count(s => s.m_loaded) <= 1) { Debug.LogError("Unloading the last loaded scene " + data.m_name + ", is not supported. Please use SceneManager.LoadScene()/EditorSceneManager.OpenScene() to switch to another scene."); return null; }
			data.m_loaded = false;
			var op = new AsyncOperation();
			EngineLoop.QueueOperation(op, () => UnloadNow(data));
			return op;
		}
		public static AsyncOperation UnloadSceneAsync(string sceneName) { return UnloadSceneAsync(GetSceneByName(BaseName(sceneName))); }
		public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) { return UnloadSceneAsync(GetSceneByBuildIndex(sceneBuildIndex)); }
		/// <summary>
		/// Here only a deferred unload is queued, and true means it was queued, while Unity's
		/// UnloadScene unloads at once.
		/// </summary>
		public static bool UnloadScene(Scene scene) { var op = UnloadSceneAsync(scene); return op != null; }
	}
}
