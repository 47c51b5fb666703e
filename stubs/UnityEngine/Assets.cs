// Stand-in for Unity's assets: ScriptableObject, Resources, TextAsset, Texture2D, Sprite, Material, Shader, AssetBundle.
// Resources come from objects registered with Resources.Add (stand-in only), then from the folder UNITY_RESOURCES_PATH
// (default: "Resources" beside the program): "<path>.json" holds a ScriptableObject ({"$type": "Namespace.Type", fields…}),
// "<path>.txt"/"<path>.bytes"/"<path>.json" read as a TextAsset. Art is not written: textures and sprites are blank.
// A field that references another asset is written {"$resource": "<path>"}: the object served under that path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		protected ScriptableObject() { }
		internal void Created() { EngineLoop.Register(this); EngineLoop.CallScriptableMessage(this, "Awake"); EngineLoop.CallScriptableMessage(this, "OnEnable"); }
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
		public static ScriptableObject CreateInstance(Type type)
		{
			var so = (ScriptableObject)ObjectCloner.CreateInstance(type);
			ObjectCloner.InitSerializedFields(so);
			so.Created();
			return so;
		}
		public void SetDirty() { }
	}

	public class TextAsset : Object
	{
		readonly byte[] m_bytes;
		public TextAsset() : this("") { }
		public TextAsset(string text) { m_bytes = System.Text.Encoding.UTF8.GetBytes(text); }
		internal TextAsset(byte[] bytes) { m_bytes = bytes; }
		public string text { get { return System.Text.Encoding.UTF8.GetString(m_bytes); } }
		public byte[] bytes { get { return m_bytes; } }
	}

	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12, PVRTC_RGB2 = 30, PVRTC_RGBA2 = 31, PVRTC_RGB4 = 32, PVRTC_RGBA4 = 33, ETC_RGB4 = 34, ETC_RGB4_3DS = 60, ETC_RGBA8_3DS = 61, ETC2_RGB = 45, ETC2_RGBA1 = 46, ETC2_RGBA8 = 47, ASTC_4x4 = 48, ASTC_5x5 = 49, ASTC_6x6 = 50, ASTC_8x8 = 51, ASTC_10x10 = 52, ASTC_12x12 = 53, ASTC_RGBA_4x4 = 54, ASTC_RGBA_5x5 = 55, ASTC_RGBA_6x6 = 56, ASTC_RGBA_8x8 = 57, ASTC_RGBA_10x10 = 58, ASTC_RGBA_12x12 = 59, DXT1Crunched = 28, DXT5Crunched = 29, ETC_RGB4Crunched = 64, ETC2_RGBA8Crunched = 65 }
	public enum FilterMode { Point, Bilinear, Trilinear }
	public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
		public FilterMode filterMode { get; set; }
		public TextureWrapMode wrapMode { get; set; }
	}
	public sealed class Texture2D : Texture
	{
		Color[] m_pixels;
		public TextureFormat format { get; }
		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipChain) { this.width = width; this.height = height; this.format = format; m_pixels = new Color[width * height]; }
		public static Texture2D whiteTexture { get { var t = new Texture2D(4, 4); t.SetPixels(Enumerable.Repeat(Color.white, 16).ToArray()); return t; } }
		public void SetPixel(int x, int y, Color c) { m_pixels[y * width + x] = c; }
		/// <summary>
		/// Out-of-range coordinates are always clamped to the edge here, whatever wrapMode says;
		/// Unity clamps or repeats them according to the wrap mode.
		/// </summary>
		public Color GetPixel(int x, int y) { return m_pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)]; }
		public void SetPixels(Color[] colors) { m_pixels = (Color[])colors.Clone(); }
		public Color[] GetPixels() { return (Color[])m_pixels.Clone(); }
		public void Apply() { }
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { }
		/// <summary>
		/// Nothing is decoded: any non-empty data gives true and leaves the size and pixels
		/// unchanged, unlike Unity, which decodes PNG or JPG data and resizes the texture.
		/// </summary>
		public bool LoadImage(byte[] data) { return data != null && data.Length > 0; }
		/// <summary>
		/// This stub always gives an empty array, whereas Unity returns the texture encoded as PNG
		/// bytes.
		/// </summary>
		public byte[] EncodeToPNG() { return new byte[0]; }
	}
	public sealed class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Vector2 pivot { get; private set; }
		public float pixelsPerUnit { get; private set; } = 100f;
		public Bounds bounds { get { return new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0)); } }
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f); }
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
		{
			var s = new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit };
			EngineLoop.Register(s);
			return s;
		}
	}
	public sealed class Shader : Object
	{
		/// <summary>
		/// A new shader is returned for any name, never null; Unity returns null when no shader has
		/// that name.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
		public static int PropertyToID(string name) { return name.GetHashCode(); }
		/// <summary>
		/// Global values are not stored by either overload, unlike Unity, where materials using
		/// that property see the value.
		/// </summary>
		public static void SetGlobalFloat(string name, float value) { }
		public static void SetGlobalFloat(int id, float value) { }
		public static void WarmupAllShaders() { }
		public bool isSupported { get { return true; } }
	}
	public class Material : Object
	{
		readonly Dictionary<string, object> m_values = new Dictionary<string, object>();
		public Shader shader { get; set; }
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source) { shader = source.shader; m_values = new Dictionary<string, object>(source.m_values); }
		public void SetFloat(string n, float v) { m_values[n] = v; }
		public float GetFloat(string n) { return m_values.TryGetValue(n, out var v) ? (float)v : 0f; }
		public void SetInt(string n, int v) { m_values[n] = v; }
		public int GetInt(string n) { return m_values.TryGetValue(n, out var v) ? (int)v : 0; }
		public void SetColor(string n, Color v) { m_values[n] = v; }
		public Color GetColor(string n) { return m_values.TryGetValue(n, out var v) ? (Color)v : Color.white; }
		public void SetVector(string n, Vector4 v) { m_values[n] = v; }
		public void SetMatrix(string n, Matrix4x4 v) { m_values[n] = v; }
		public void SetTexture(string n, Texture v) { m_values[n] = v; }
		public Texture GetTexture(string n) { return m_values.TryGetValue(n, out var v) ? v as Texture : null; }
		public Vector4 GetVector(string n) { return m_values.TryGetValue(n, out var v) && v is Vector4 x ? x : default(Vector4); }
		public void SetTextureOffset(string n, Vector2 v) { m_values[n + "_ST_offset"] = v; }
		public Vector2 GetTextureOffset(string n) { return m_values.TryGetValue(n + "_ST_offset", out var v) ? (Vector2)v : Vector2.zero; }
		public void SetTextureScale(string n, Vector2 v) { m_values[n + "_ST_scale"] = v; }
		public Vector2 GetTextureScale(string n) { return m_values.TryGetValue(n + "_ST_scale", out var v) ? (Vector2)v : Vector2.one; }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
		public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }
		public int renderQueue { get; set; } = -1;
		public void CopyPropertiesFromMaterial(Material mat) { foreach (var kv in mat.m_values) m_values[kv.Key] = kv.Value; }
		/// <summary>
		/// This is true only for names set earlier on this material (or copied from another); Unity
		/// answers from the properties the shader declares.
		/// </summary>
		public bool HasProperty(string n) { return m_values.ContainsKey(n); }
		public void EnableKeyword(string k) { m_values["kw:" + k] = true; }
		public void DisableKeyword(string k) { m_values.Remove("kw:" + k); }
		public bool IsKeywordEnabled(string k) { return m_values.ContainsKey("kw:" + k); }
	}

	public class ResourceRequest : AsyncOperation
	{
		internal Object m_asset;
		public Object asset { get { return m_asset; } }
	}

	public static class Resources
	{
		static readonly Dictionary<string, Object> s_added = new Dictionary<string, Object>();
		static readonly Dictionary<string, Object> s_loaded = new Dictionary<string, Object>();

		/// <summary>Stand-in only: an object served under a resources path (what the project's Resources folders hold, such as prefabs).</summary>
		public static void Add(string path, Object obj) { s_added[path] = obj; }
		/// <summary>
		/// Stand-in only: a prefab asset served under a resources path (prefabs are Unity's and not written, so the start
		/// and tests assemble them). It lies in no scene and its scripts get no messages; add children by parenting them to
		/// it before adding their components. Instantiate makes live copies.
		/// </summary>
		public static GameObject AddPrefab(string path)
		{
			var go = new GameObject(Path.GetFileName(path), false, false) { m_isAsset = true };
			s_added[path] = go;
			return go;
		}
		/// <summary>Stand-in only: forgets added and loaded resources.</summary>
		public static void Clear() { s_added.Clear(); s_loaded.Clear(); }
		internal static void ForgetLoaded() { s_loaded.Clear(); }

		/// <summary>
		/// The resources roots, like Unity's "Resources" folders: UNITY_RESOURCES_PATH (folders separated by the path
		/// separator), else every folder named Resources under UNITY_ASSETS_PATH, else "Resources" beside the program.
		/// </summary>
		static IEnumerable<string> Folders
		{
			get
			{
				var list = Environment.GetEnvironmentVariable("UNITY_RESOURCES_PATH");
				if (!string.IsNullOrEmpty(list)) return list.Split(Path.PathSeparator);
				var assets = Environment.GetEnvironmentVariable("UNITY_ASSETS_PATH");
				if (string.IsNullOrEmpty(assets)) return new[] { Path.Combine(AppContext.BaseDirectory, "Resources") };
				if (s_assetsRoot != assets)
				{
					s_assetsRoot = assets;
					s_roots = Directory.GetDirectories(Path.GetFullPath(assets), "Resources", SearchOption.AllDirectories)
						.Where(d => !d.Split(Path.DirectorySeparatorChar).Any(n => n == "bin" || n == "obj" || n.StartsWith("."))).OrderBy(d => d).ToArray();
				}
				return s_roots;
			}
		}
		static string s_assetsRoot;
		static string[] s_roots;
		static string Folder(string path)
		{
			foreach (var root in Folders)
			{
				var dir = Path.GetDirectoryName(Path.Combine(root, path));
				if (Directory.Exists(dir) && Directory.GetFiles(dir, Path.GetFileName(path) + ".*").Length > 0) return root;
			}
			return Folders.FirstOrDefault() ?? AppContext.BaseDirectory;
		}

		static Object LoadPath(string path, Type type)
		{
			if (s_added.TryGetValue(path, out var added) && added && type.IsInstanceOfType(added)) return added;
			if (s_loaded.TryGetValue(path, out var loaded) && loaded && type.IsInstanceOfType(loaded)) return loaded;
			var file = Path.Combine(Folder(path), path);
			Object obj = null;
			if (File.Exists(file + ".json") && (typeof(ScriptableObject).IsAssignableFrom(type) || type == typeof(Object)))
			{
				var json = JObject.Parse(File.ReadAllText(file + ".json"));
				var t = FindType((string)json["$type"]);
				if (t != null && type.IsAssignableFrom(t))
				{
					json.Remove("$type");
					var so = (ScriptableObject)ObjectCloner.CreateInstance(t);
					ObjectCloner.InitSerializedFields(so);
					so.name = Path.GetFileName(path);
					// Arrays of references are set by SetReferences below, not read as values (their elements may be abstract).
					var values = new JObject(json.Properties().Where(p => !(p.Value is JArray a && a.Count > 0 && a.All(i => i is JObject o && o["$resource"] != null))));
					JsonUtility.FromJsonOverwrite(values.ToString(), so);
					s_loaded[path] = so; // references back to this asset (a cycle) find it
					SetReferences(so, json);
					so.Created();
					obj = so;
				}
			}
			if (obj == null && type.IsAssignableFrom(typeof(TextAsset)))
				foreach (var ext in new[] { ".txt", ".bytes", ".json", ".csv", ".xml" })
					if (File.Exists(file + ext)) { obj = new TextAsset(File.ReadAllBytes(file + ext)) { name = Path.GetFileName(path) }; break; }
			if (obj != null) s_loaded[path] = obj;
			return obj;
		}

		static void SetReferences(Object obj, JObject json)
		{
			foreach (var p in json.Properties())
			{
				var items = p.Value as JArray;
				if ((!(p.Value is JObject r) || r["$resource"] == null) && (items == null || !items.All(i => i is JObject o && o["$resource"] != null))) continue;
				System.Reflection.FieldInfo f = null;
				for (var t = obj.GetType(); f == null && t != null; t = t.BaseType)
					f = t.GetField(p.Name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
				// An array (or List) of references ([{"$resource": …}, …]) holds the objects served under those paths.
				var list = f != null && f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>);
				var element = f?.FieldType.IsArray == true ? f.FieldType.GetElementType() : list ? f.FieldType.GetGenericArguments()[0] : null;
				if (items != null && element != null && typeof(Object).IsAssignableFrom(element))
				{
					var array = Array.CreateInstance(element, items.Count);
					for (int i = 0; i < items.Count; i++) array.SetValue(LoadPath((string)items[i]["$resource"], element), i);
					f.SetValue(obj, list ? Activator.CreateInstance(f.FieldType, array) : array);
				}
				else if (f != null && p.Value is JObject r2 && typeof(Object).IsAssignableFrom(f.FieldType)) f.SetValue(obj, LoadPath((string)r2["$resource"], f.FieldType));
			}
		}

		internal static Type FindType(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null);
		}

		public static T Load<T>(string path) where T : Object { return (T)LoadPath(path, typeof(T)); }
		public static Object Load(string path) { return LoadPath(path, typeof(Object)); }
		public static Object Load(string path, Type type) { return LoadPath(path, type); }
		public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }
		public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }
		public static ResourceRequest LoadAsync(string path, Type type)
		{
			var r = new ResourceRequest();
			EngineLoop.QueueOperation(r, null);
			r.m_asset = LoadPath(path, type);
			return r;
		}
		public static T[] LoadAll<T>(string path) where T : Object { return LoadAll(path, typeof(T)).Cast<T>().ToArray(); }
		public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }
		public static Object[] LoadAll(string path, Type type)
		{
			var prefix = path.TrimEnd('/');
			var paths = new HashSet<string>(s_added.Keys.Where(k => prefix.Length == 0 || k == prefix || k.StartsWith(prefix + "/")));
			foreach (var root in Folders)
			{
				var dir = Path.Combine(root, prefix);
				if (!Directory.Exists(dir)) continue;
				foreach (var f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
				{
					var rel = Path.GetRelativePath(root, f).Replace('\\', '/');
					paths.Add(rel.Substring(0, rel.Length - Path.GetExtension(rel).Length));
				}
			}
			return paths.OrderBy(p => p).Select(p => LoadPath(p, type)).Where(o => o != null).ToArray();
		}
		public static T[] FindObjectsOfTypeAll<T>() where T : Object { return EngineLoop.FindObjects(typeof(T), true).Cast<T>().ToArray(); }
		public static Object[] FindObjectsOfTypeAll(Type type) { return EngineLoop.FindObjects(type, true).ToArray(); }
		public static void UnloadAsset(Object asset) { foreach (var k in s_loaded.Where(p => p.Value == asset).Select(p => p.Key).ToList()) s_loaded.Remove(k); }
		/// <summary>
		/// Nothing is unloaded here, and the loaded-resources cache is kept, unlike Unity, which
		/// frees assets no longer referenced.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); EngineLoop.QueueOperation(op, null); return op; }
	}
}
