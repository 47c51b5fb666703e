// Stand-in for Unity's AssetBundle, Hash128, CachedAssetBundle and Caching. A bundle keeps the bytes it was loaded from and its name;
// when those bytes are the stand-in's bundle form (JSON: {"scenes": [...], "assets": [...]}) it lists those scenes and asset names.
// Caching keeps downloaded bundle versions as files under the data folder ("UnityCache/<name>/<hash>"), last use = file time.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	public struct Hash128 : IEquatable<Hash128>, IComparable<Hash128>
	{
		readonly string m_hex;
		Hash128(string hex) { m_hex = hex; }
		public bool isValid { get { return !string.IsNullOrEmpty(m_hex) && m_hex.Any(c => c != '0'); } }
		public static Hash128 Parse(string hashString) { return new Hash128((hashString ?? "").ToLowerInvariant().PadRight(32, '0').Substring(0, 32)); }
		public static Hash128 Compute(string data)
		{
			using (var md5 = System.Security.Cryptography.MD5.Create())
				return new Hash128(BitConverter.ToString(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(data))).Replace("-", "").ToLowerInvariant());
		}
		public override string ToString() { return m_hex ?? new string('0', 32); }
		public static bool operator ==(Hash128 a, Hash128 b) { return a.ToString() == b.ToString(); }
		public static bool operator !=(Hash128 a, Hash128 b) { return !(a == b); }
		public bool Equals(Hash128 o) { return this == o; }
		public override bool Equals(object o) { return o is Hash128 h && this == h; }
		public override int GetHashCode() { return ToString().GetHashCode(); }
		public int CompareTo(Hash128 o) { return string.CompareOrdinal(ToString(), o.ToString()); }
	}

	public struct CachedAssetBundle
	{
		public CachedAssetBundle(string name, Hash128 hash) { this.name = name; this.hash = hash; }
		public string name { get; set; }
		public Hash128 hash { get; set; }
	}

	public class AssetBundleCreateRequest : AsyncOperation
	{
		internal AssetBundle m_bundle;
		public AssetBundle assetBundle { get { return m_bundle; } }
	}
	public class AssetBundleRequest : ResourceRequest
	{
		internal Object[] m_all = new Object[0];
		public Object[] allAssets { get { return m_all; } }
	}

	public sealed class AssetBundle : Object
	{
		static readonly List<AssetBundle> s_loaded = new List<AssetBundle>();
		readonly List<string> m_scenes = new List<string>();
		readonly List<string> m_assets = new List<string>();
		public byte[] bytes { get; private set; }
		public bool isStreamedSceneAssetBundle { get { return m_scenes.Count > 0; } }

		internal static AssetBundle LoadFromMemory(byte[] data, string name)
		{
			if (data == null || data.Length == 0) return null;
			var bundle = new AssetBundle { bytes = data, name = name };
			try
			{
				var json = JObject.Parse(System.Text.Encoding.UTF8.GetString(data));
				bundle.m_scenes.AddRange(json["scenes"]?.Values<string>() ?? new string[0]);
				bundle.m_assets.AddRange(json["assets"]?.Values<string>() ?? new string[0]);
				if (json["name"] != null) bundle.name = (string)json["name"];
			}
			catch (Exception) { }
			if (s_loaded.Any(b => b && b.name == bundle.name && !string.IsNullOrEmpty(bundle.name)))
			{
				Debug.LogError("The AssetBundle '" + bundle.name + "' can't be loaded because another AssetBundle with the same files is already loaded.");
				return null;
			}
			s_loaded.Add(bundle);
			EngineLoop.Register(bundle);
			return bundle;
		}
		public static AssetBundle LoadFromMemory(byte[] binary) { return LoadFromMemory(binary, ""); }
		/// <summary>
		/// The crc argument is ignored here, unlike Unity, which rejects a bundle whose CRC does
		/// not match a nonzero crc.
		/// </summary>
		public static AssetBundle LoadFromMemory(byte[] binary, uint crc) { return LoadFromMemory(binary, ""); }
		/// <summary>
		/// The bundle is loaded before the request is returned, so assetBundle is already set;
		/// Unity loads the bundle over later frames.
		/// </summary>
		public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary, uint crc = 0)
		{
			var r = new AssetBundleCreateRequest { m_bundle = LoadFromMemory(binary, "") };
			EngineLoop.QueueOperation(r, null);
			return r;
		}
		/// <summary>
		/// This stub ignores crc and offset and always reads the whole file. Unity skips offset
		/// bytes and checks a nonzero crc.
		/// </summary>
		public static AssetBundle LoadFromFile(string path, uint crc = 0, ulong offset = 0)
		{
			return File.Exists(path) ? LoadFromMemory(File.ReadAllBytes(path), Path.GetFileName(path)) : null;
		}
		public static AssetBundleCreateRequest LoadFromFileAsync(string path, uint crc = 0, ulong offset = 0)
		{
			var r = new AssetBundleCreateRequest { m_bundle = LoadFromFile(path) };
			EngineLoop.QueueOperation(r, null);
			return r;
		}
		public static IEnumerable<AssetBundle> GetAllLoadedAssetBundles() { return s_loaded.Where(b => b).ToList(); }
		public static void UnloadAllAssetBundles(bool unloadAllObjects) { foreach (var b in s_loaded.ToList()) b.Unload(unloadAllObjects); }

		public string[] GetAllScenePaths() { return m_scenes.ToArray(); }
		public string[] GetAllAssetNames() { return m_assets.ToArray(); }
		public bool Contains(string assetName) { return m_assets.Contains(assetName, StringComparer.OrdinalIgnoreCase); }
		public Object LoadAsset(string assetName) { return LoadAsset(assetName, typeof(Object)); }
		public T LoadAsset<T>(string assetName) where T : Object { return (T)LoadAsset(assetName, typeof(T)); }
		/// <summary>Bundled assets are Unity's (not written): an asset the bundle lists comes from Resources under its path without extension.</summary>
		public Object LoadAsset(string assetName, Type type)
		{
			var listed = m_assets.FirstOrDefault(a => string.Equals(a, assetName, StringComparison.OrdinalIgnoreCase) || string.Equals(Path.GetFileNameWithoutExtension(a), assetName, StringComparison.OrdinalIgnoreCase));
			if (listed == null) return null;
			return Resources.Load(listed.Substring(0, listed.Length - Path.GetExtension(listed).Length), type);
		}
		public AssetBundleRequest LoadAssetAsync(string assetName, Type type)
		{
			var r = new AssetBundleRequest { m_asset = LoadAsset(assetName, type) };
			r.m_all = r.m_asset ? new[] { r.m_asset } : new Object[0];
			EngineLoop.QueueOperation(r, null);
			return r;
		}
		public AssetBundleRequest LoadAssetAsync<T>(string assetName) where T : Object { return LoadAssetAsync(assetName, typeof(T)); }
		/// <summary>The stand-in's assets have no sub-assets: allAssets holds the asset itself.</summary>
		public AssetBundleRequest LoadAssetWithSubAssetsAsync(string assetName, Type type) { return LoadAssetAsync(assetName, type); }
		public AssetBundleRequest LoadAssetWithSubAssetsAsync(string assetName) { return LoadAssetAsync(assetName, typeof(Object)); }
		public AssetBundleRequest LoadAssetAsync(string assetName) { return LoadAssetAsync(assetName, typeof(Object)); }
		public Object[] LoadAllAssets(Type type) { return m_assets.Select(a => LoadAsset(a, type)).Where(o => o).ToArray(); }
		public T[] LoadAllAssets<T>() where T : Object { return LoadAllAssets(typeof(T)).Cast<T>().ToArray(); }
		public AssetBundleRequest LoadAllAssetsAsync(Type type)
		{
			var r = new AssetBundleRequest { m_all = LoadAllAssets(type) };
			EngineLoop.QueueOperation(r, null);
			return r;
		}
		public AssetBundleRequest LoadAllAssetsAsync<T>() { return LoadAllAssetsAsync(typeof(T)); }
		public AssetBundleRequest LoadAllAssetsAsync() { return LoadAllAssetsAsync(typeof(Object)); }
		/// <summary>
		/// The argument is ignored, so assets already loaded from the bundle stay alive; Unity
		/// destroys them too when it is true.
		/// </summary>
		public void Unload(bool unloadAllLoadedObjects) { s_loaded.Remove(this); DestroyImmediate(this); }
	}

	public static class Caching
	{
		const string DataFile = "__data";
		static string Root { get { return Path.Combine(Application.persistentDataPath, "UnityCache"); } }
		static string BundleFolder(string name) { return Path.Combine(Root, Uri.EscapeDataString(name ?? "")); }
		static string DataPath(string name, Hash128 hash) { return Path.Combine(BundleFolder(name), hash.ToString(), DataFile); }

		internal static byte[] Read(string name, Hash128 hash)
		{
			var file = DataPath(name, hash);
			if (!File.Exists(file)) return null;
			File.SetLastWriteTimeUtc(file, DateTime.UtcNow);
			return File.ReadAllBytes(file);
		}
		internal static void Store(string name, Hash128 hash, byte[] data)
		{
			var file = DataPath(name, hash);
			if (File.Exists(file)) return;
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			File.WriteAllBytes(file, data);
		}

		public static bool ready { get { return true; } }
		public static bool compressionEnabled { get; set; } = true;
		/// <summary>
		/// This is fixed at one, and GetCacheAt ignores its index. Unity keeps a list of caches
		/// added with AddCache and counts those.
		/// </summary>
		public static int cacheCount { get { return 1; } }
		/// <summary>The one cache: the folder in the data folder where downloaded bundle versions are kept.</summary>
		public static Cache defaultCache { get { return new Cache(Root); } }
		/// <summary>
		/// The setter does nothing, so writes always go to the single cache folder, unlike Unity,
		/// where a cache added with AddCache can be chosen.
		/// </summary>
		public static Cache currentCacheForWriting { get { return defaultCache; } set { } }
		public static Cache GetCacheAt(int cacheIndex) { return defaultCache; }
		public static bool IsVersionCached(CachedAssetBundle cachedBundle) { return File.Exists(DataPath(cachedBundle.name, cachedBundle.hash)); }
		public static bool MarkAsUsed(CachedAssetBundle cachedBundle)
		{
			var file = DataPath(cachedBundle.name, cachedBundle.hash);
			if (!File.Exists(file)) return false;
			File.SetLastWriteTimeUtc(file, DateTime.UtcNow);
			return true;
		}
		public static bool ClearCache() { if (Directory.Exists(Root)) Directory.Delete(Root, true); return true; }
		/// <summary>Removes the versions not used for the given number of seconds.</summary>
		public static bool ClearCache(int expiration)
		{
			if (!Directory.Exists(Root)) return true;
			foreach (var file in Directory.GetFiles(Root, DataFile, SearchOption.AllDirectories))
				if ((DateTime.UtcNow - File.GetLastWriteTimeUtc(file)).TotalSeconds > expiration) Directory.Delete(Path.GetDirectoryName(file), true);
			return true;
		}
		public static bool ClearOtherCachedVersions(string assetBundleName, Hash128 hash)
		{
			var folder = BundleFolder(assetBundleName);
			if (!Directory.Exists(folder)) return true;
			foreach (var version in Directory.GetDirectories(folder))
				if (Path.GetFileName(version) != hash.ToString()) Directory.Delete(version, true);
			return true;
		}
		public static bool ClearAllCachedVersions(string assetBundleName)
		{
			var folder = BundleFolder(assetBundleName);
			if (Directory.Exists(folder)) Directory.Delete(folder, true);
			return true;
		}
	}
}
