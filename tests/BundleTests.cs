/*
 * Tests the bundle manager against a local HTTP folder server. FolderServer serves a temp cdn
 * folder, answers 404 for missing files, and can first answer a set number of requests with 500.
 * Each test writes bundle files as small JSON asset lists plus a version manifest, then starts the
 * server and a BundleManager and runs engine frames until handles finish. The constructor points
 * BundleConfig at a port chosen by FreePort and at the "dev/" bucket, and it redirects the
 * Resources path. The port is fixed before any server exists, so a test can start the manager with
 * no server and bring the server up later on the same URL.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using AM.BundleSystem;
using AM.LazySystem;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>The bundle CDN: a folder served over http on 127.0.0.1 (a missing file answers 404).</summary>
	public sealed class FolderServer : IDisposable
	{
		readonly HttpListener m_listener = new HttpListener();
		readonly string m_folder;
		/// <summary>
		/// Paths of every request received, in arrival order, including those answered 404 or 500.
		/// The serving thread adds them under a lock on the list.
		/// </summary>
		public readonly List<string> Requests = new List<string>();
		public readonly string Url;
		/// <summary>Requests still to be answered 500 (server error) before the folder is served.</summary>
		public int Failing;

		public static int FreePort()
		{
			// Binding port 0 lets the OS pick a free port. The probe is stopped at once, so the
			// port is free at that moment but not reserved.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start(); int port = ((IPEndPoint)probe.LocalEndpoint).Port; probe.Stop();
			return port;
		}

		public FolderServer(string folder, int port)
		{
			m_folder = folder;
			// HttpListener needs its prefix to end with "/".
			Url = "http://127.0.0.1:" + port + "/";
			m_listener.Prefixes.Add(Url);
			m_listener.Start();
			// A background thread, so a server left running does not keep the test process alive.
			new Thread(Serve) { IsBackground = true }.Start();
		}

		void Serve()
		{
			while (m_listener.IsListening)
			{
				HttpListenerContext ctx;
				// GetContext throws once the listener is stopped or closed, and returning ends the
				// thread.
				try { ctx = m_listener.GetContext(); } catch { return; }
				var path = ctx.Request.Url.AbsolutePath;
				lock (Requests) Requests.Add(path);
				// The leading '/' is trimmed so Path.Combine does not treat the path as rooted.
				// For example, "/dev/core" maps to folder/dev/core.
				var file = Path.Combine(m_folder, path.TrimStart('/'));
				var bytes = File.Exists(file) ? File.ReadAllBytes(file) : new byte[0];
				ctx.Response.StatusCode = File.Exists(file) ? 200 : 404;
				// With Failing at 1, the decrement gives 0, which is >= 0, so this request gets
				// "busy" with 500 whether the file exists or not. The next request takes it to -1
				// and is served normally.
				if (Interlocked.Decrement(ref Failing) >= 0) { bytes = System.Text.Encoding.UTF8.GetBytes("busy"); ctx.Response.StatusCode = 500; }
				ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
				ctx.Response.Close();
			}
		}

		/// <summary>
		/// The guard makes a second Dispose harmless. The first test disposes the server itself,
		/// and the fixture's Dispose calls it again.
		/// </summary>
		public void Dispose() { if (m_listener.IsListening) { m_listener.Stop(); m_listener.Close(); } }
	}

	public class BundleTests : EngineTest
	{
		readonly string m_cdn;
		readonly string m_builtIn;
		readonly string m_resources;
		/// <summary>
		/// Read before the constructor overwrites the variable, so Dispose can restore it.
		/// </summary>
		readonly string m_previousResources = Environment.GetEnvironmentVariable("UNITY_RESOURCES_PATH");
		/// <summary>
		/// Chosen once per test, so a server started later in the test binds to the URL
		/// BundleConfig already names.
		/// </summary>
		readonly int m_port = FolderServer.FreePort();
		FolderServer m_server;

		public BundleTests()
		{
			m_cdn = Path.Combine(DataPath, "cdn");
			// Built-in bundles and their manifest go here, named with a ".resource" suffix.
			m_builtIn = Path.Combine(Application.streamingAssetsPath, "Bundles");
			m_resources = Path.Combine(DataPath, "Resources");
			Directory.CreateDirectory(Path.Combine(m_cdn, "dev"));
			Directory.CreateDirectory(m_builtIn);
			Directory.CreateDirectory(m_resources);
			// Resources.Load reads JSON files from this folder, which is how the first test builds
			// its lazy prefab.
			Environment.SetEnvironmentVariable("UNITY_RESOURCES_PATH", m_resources);
			Resources.Clear();
			// The BundleConfig setting points the bundle URL at this machine.
			JsonUtility.FromJsonOverwrite("{\"m_remoteURL\": \"http://127.0.0.1:" + m_port + "/\", \"m_bundleDevelopmentBucket\": \"dev/\"}", BundleConfig.Instance);
		}

		public override void Dispose()
		{
			// Not every test starts a server.
			m_server?.Dispose();
			AssetBundle.UnloadAllAssetBundles(true);
			Resources.Clear();
			Environment.SetEnvironmentVariable("UNITY_RESOURCES_PATH", m_previousResources);
			base.Dispose();
		}

		/// <summary>
		/// failing sets how many first requests get 500.
		/// </summary>
		void StartServer(int failing = 0) { m_server = new FolderServer(m_cdn, m_port) { Failing = failing }; }

		/// <summary>
		/// Frames at Unity's pace (each takes its game time in real time): the game gives a request up as stalled after
		/// its DataTimeout in game time, while the server and file reads answer in real time.
		/// </summary>
		static new bool RunUntil(Func<bool> condition, int maxFrames = 3000) { return EngineLoop.RunUntil(condition, maxFrames, (int)(EngineLoop.FrameTime * 1000)); }

		/// <summary>A bundle in the stand-in's form, its size and its hash.</summary>
		static (long size, Hash128 hash) WriteBundle(string file, params string[] assets)
		{
			// The size is text.Length, which equals the UTF-8 byte count written because the asset
			// paths used here are ASCII.
			var text = "{\"assets\": [" + string.Join(", ", assets.Select(a => "\"" + a + "\"")) + "]}";
			File.WriteAllText(file, text);
			return (text.Length, Hash128.Compute(text));
		}

		static void WriteManifest(string file, params (string name, long size, Hash128 hash, string[] deps)[] bundles)
		{
			var manifest = new BundleVersionManifest();
			// Each bundle is added with CRC 0 and no scenes.
			foreach (var b in bundles) manifest.AddBundle(b.name, b.size, 0, b.hash, b.deps, null);
			using (var stream = File.Create(file)) Assert.True(manifest.Save(stream));
		}

		/// <summary>The manager as the start scene holds it: remote manifests allowed.</summary>
		static BundleManager StartManager()
		{
			var go = new GameObject("BundleManager");
			// Because the object is inactive, the component's start-up waits until the flag below
			// is set.
			go.SetActive(false);
			var manager = go.AddComponent<BundleManager>();
			JsonUtility.FromJsonOverwrite("{\"m_onlyBuiltInBundlesMode\": false}", manager);
			go.SetActive(true);
			// Waits for either outcome, and callers check which one happened.
			Assert.True(RunUntil(() => BundleManager.Initialized || BundleManager.InitializationFailed));
			return manager;
		}

		[Fact]
		public void BundlesDownloadWithTheirDependenciesAndLoadLaterFromTheCache()
		{
			var core = WriteBundle(Path.Combine(m_cdn, "dev", "core"), "Assets/Shared/core.mat");
			var knight = WriteBundle(Path.Combine(m_cdn, "dev", "knight"), "Assets/Heroes/knight.prefab");
			// knight depends on core, and the manifest sits at the bucket's version file path on
			// the CDN.
			WriteManifest(Path.Combine(m_cdn, "dev", BundleManager.BundleVersionFile), ("core", core.size, core.hash, null), ("knight", knight.size, knight.hash, new[] { "core" }));
			var prefab = new GameObject("knight");
			Resources.Add("Assets/Heroes/knight", prefab);
			StartServer();

			StartManager();
			Assert.False(BundleManager.Instance.UpdateNeeded);
			var bundle = BundleManager.Instance.GetBundle("knight");
			// None: the bundle is neither built in nor downloaded yet.
			Assert.Equal(LazyAvailability.None, bundle.Availability);

			LazyBundle.Handle handle = null;
			bundle.Acquire(ref handle);
			var progress = BundleManager.Instance.GetProgressForAllRequiredNow();
			// Acquiring knight also requires its dependency core, so the progress covers both and
			// TotalSize is their sum.
			Assert.Equal(new[] { "core", "knight" }, progress.Bundles.Select(b => b.BundleName).OrderBy(n => n));
			Assert.Equal(core.size + knight.size, progress.TotalSize);
			Assert.True(RunUntil(() => handle.Done));
			Assert.Null(handle.Error);
			Assert.True(progress.Done);
			Assert.Equal(1f, progress.Progress);
			// Null once nothing is pending.
			Assert.Null(BundleManager.Instance.GetProgressForAllRequiredNow());
			Assert.Contains("/dev/core", m_server.Requests);

			var request = handle.LoadAssetAsync<GameObject>("knight");
			Assert.True(RunUntil(() => request.IsDone));
			Assert.Same(prefab, request.Asset);
			bundle.Release(ref handle);

			// Offline now: the cached versions serve a lazy prefab whose loader names the bundle.
			m_server.Dispose();
			// The server is already stopped, so the count cannot grow. An equal count later shows
			// the load used the cache.
			var served = m_server.Requests.Count;
			File.WriteAllText(Path.Combine(m_resources, "knightLoader.json"), "{\"$type\": \"AM.BundleSystem.LazyBundleLoader\", \"m_bundleName\": \"knight\"}");
			// The prefab's m_loader refers by $resource to the loader file above, and that loader
			// names the bundle.
			File.WriteAllText(Path.Combine(m_resources, "knightPrefab.json"), "{\"$type\": \"AM.LazySystem.LazyPrefab\", \"m_path\": \"Assets/Heroes/knight.prefab\", \"m_loader\": {\"$resource\": \"knightLoader\"}}");
			var lazy = Resources.Load<LazyPrefab>("knightPrefab");
			// OnDevice because the earlier download is cached.
			Assert.Equal(LazyAvailability.OnDevice, lazy.Availability);
			LazyPrefab.Handle prefabHandle = null;
			lazy.Acquire(ref prefabHandle);
			Assert.True(RunUntil(() => prefabHandle.Done));
			Assert.Same(prefab, prefabHandle.Asset);
			Assert.Equal(served, m_server.Requests.Count);
			Assert.Equal(BundleErrorFlags.None, BundleManager.Instance.ErrorFlags);
		}

		[Fact]
		public void MissingOrFailingServerSetsErrorFlagsUntilTheBundleArrives()
		{
			var core = WriteBundle(Path.Combine(m_builtIn, "core.resource"), "Assets/Shared/core.mat");
			var knight = WriteBundle(Path.Combine(m_cdn, "dev", "knight"), "Assets/Heroes/knight.prefab");
			// The manifest is built in and no server is running yet, so the manager still
			// initializes.
			WriteManifest(Path.Combine(m_builtIn, "_version.resource"), ("core", core.size, core.hash, null), ("knight", knight.size, knight.hash, new[] { "core" }));
			// The _builtIn list marks core as shipped with the app, so only knight needs the CDN.
			File.WriteAllText(Path.Combine(m_builtIn, "_builtIn.resource"), "core\n");

			StartManager();
			Assert.True(BundleManager.Initialized);
			var bundle = BundleManager.Instance.GetBundle("knight");
			Assert.True(BundleManager.Instance.GetBundle("core").IsBuiltIn);
			Assert.False(bundle.IsBuiltIn);

			LazyBundle.Handle handle = null;
			bundle.Acquire(ref handle);
			// With nothing listening, the manager sets NoConnection and keeps the handle open
			// instead of failing it.
			Assert.True(RunUntil(() => BundleManager.Instance.ErrorFlags == BundleErrorFlags.NoConnection));
			Assert.False(handle.Done);

			// The first request after the server starts gets 500, which sets ServerError. A later
			// request succeeds and clears the flags.
			StartServer(failing: 1);
			Assert.True(RunUntil(() => (BundleManager.Instance.ErrorFlags & BundleErrorFlags.ServerError) != 0));
			Assert.True(RunUntil(() => handle.Done));
			Assert.Null(handle.Error);
			Assert.Equal(BundleErrorFlags.None, BundleManager.Instance.ErrorFlags);
			// core is built in, so it is never fetched.
			Assert.DoesNotContain("/dev/core", m_server.Requests);
		}

		[Fact]
		public void ABundleMissingOnTheServerEndsItsHandleWithAnError()
		{
			// The manifest names the bundle, but the server has no such file (404).
			var knight = WriteBundle(Path.Combine(DataPath, "knight"), "Assets/Heroes/knight.prefab");
			// The bundle file was written outside the cdn folder, so the server answers 404 for
			// it.
			WriteManifest(Path.Combine(m_cdn, "dev", BundleManager.BundleVersionFile), ("knight", knight.size, knight.hash, null));
			StartServer();

			StartManager();
			LazyBundle.Handle handle = null;
			BundleManager.Instance.GetBundle("knight").Acquire(ref handle);
			// Capped at 600 frames, enough for the manager to give up on a 404.
			Assert.True(RunUntil(() => handle.Done, 600));
			Assert.NotNull(handle.Error);
			Assert.Contains("/dev/knight", m_server.Requests);
		}

		[Fact]
		public void EmptyRemoteVersionAsksForAnUpdateOverTheBuiltInBundles()
		{
			var core = WriteBundle(Path.Combine(m_builtIn, "core.resource"), "Assets/Shared/core.mat");
			WriteManifest(Path.Combine(m_builtIn, "_version.resource"), ("core", core.size, core.hash, null));
			File.WriteAllText(Path.Combine(m_builtIn, "_builtIn.resource"), "core\n");
			// The remote version file exists but is empty.
			File.WriteAllBytes(Path.Combine(m_cdn, "dev", BundleManager.BundleVersionFile), new byte[0]);
			StartServer();

			StartManager();
			Assert.True(BundleManager.InitializationFailed);
			Assert.True(BundleManager.EarlyInstance.UpdateNeeded);
			// The empty remote file is what ends up stored as the current version file.
			Assert.Equal(0L, new FileInfo(BundleManager.CurrentVersionFilePath).Length);
		}

		[Fact]
		public void ManifestRoundTripsThroughItsGzipFormAndRejectsOtherBytes()
		{
			var manifest = new BundleVersionManifest();
			// The arguments are name, size, CRC, hash, dependencies and scenes, each checked after
			// the round trip.
			manifest.AddBundle("level", 1234, 42u, Hash128.Compute("level"), new[] { "core" }, new[] { "Assets/Scenes/Level.unity" });
			manifest.AddBundle("core", 10, 7u, Hash128.Compute("core"), null, null);
			var stream = new MemoryStream();
			Assert.True(manifest.Save(stream));

			var read = BundleVersionManifest.Parse(stream.ToArray()).GetBundles();
			Assert.Equal(new[] { "core", "level" }, read.Keys.OrderBy(k => k));
			var level = read["level"];
			Assert.Equal(1234, level.Size);
			Assert.Equal(42u, level.CRC);
			Assert.Equal(Hash128.Compute("level"), level.Hash);
			Assert.Equal(new[] { "core" }, level.Dependencies);
			Assert.Equal(new[] { "Assets/Scenes/Level.unity" }, level.Scenes);
			// A null dependency list reads back as empty.
			Assert.Empty(read["core"].Dependencies);

			// Bytes not in the saved form, here plain JSON, make Parse return null.
			Assert.Null(BundleVersionManifest.Parse(System.Text.Encoding.UTF8.GetBytes("{\"bundles\": {}}")));
		}
	}
}
