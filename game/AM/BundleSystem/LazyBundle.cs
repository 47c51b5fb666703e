/*
 * Models one asset bundle that loads on demand, along with a handle that owns the loaded result.
 * Request levels flow down through direct dependencies, and once a level reaches Request the
 * bundle is fetched. A fetch first tries BundleCache, then Unity's download cache, then the remote
 * or built-in path. When a fetch finishes, OnBundleLoaded either hands the bundle to the live
 * Handle or, if there is none, pushes it back into BundleCache. A Handle completes only once its
 * own bundle has arrived and every handle it acquired for a direct dependency reports Done.
 */
using System;
using System.Linq;
using UnityEngine;
using AM.WebRequests;
using AM.LazySystem;

namespace AM.BundleSystem
{
	public sealed class LazyBundle : LazyObject
	{
		[DevelopmentChannel("BundleLoading", Color = "olive")]
		internal class Development : DevelopmentBase<Development> { }
		
		private AssetBundleWebRequest m_request;
		private bool m_requestFromCache;

		public string BundleName { get; internal set; }
		public long Size { get; internal set; }
		public LazyBundle[] Dependencies { get; internal set; }
		public LazyBundle[] DirectDependencies { get; internal set; }

		public override LazyAvailability Availability
		{
			get
			{
				if (LocalAvailability == LazyAvailability.None)
				{
					return LazyAvailability.None;
				}

				// Every transitive dependency counts here, and the lowest LocalAvailability among
				// them caps the result; a bundle with no dependencies is treated as Available.
				var dependenciesAvailability = (Dependencies.Length == 0)
					? LazyAvailability.Available
					: Dependencies.Min(b => b.LocalAvailability);
					
				if (dependenciesAvailability == LazyAvailability.None)
				{
					return LazyAvailability.None;
				}

				if (LocalAvailability == LazyAvailability.Incomplete || dependenciesAvailability == LazyAvailability.Incomplete)
				{
					return LazyAvailability.Incomplete;
				}

				return LazyAvailability.Available;
			}
		}

		public long AvailableSize
		{
			get
			{
				if (LocalAvailability == LazyAvailability.Available)
				{
					return Size;
				}

				if (m_request != null)
				{
					// This is a byte estimate taken from download progress: with Size 1000 and
					// Progress 0.25, it reports 250.
					return Mathf.RoundToInt(m_request.Progress * Size);
				}

				return 0;
			}
		}

		public override string ReferencedObjectCode => BundleName;
		

		internal string NameWithVariant { get; set; }
		internal Hash128 Hash { get; set; }
		internal uint CRC { get; set; }
		public bool IsBuiltIn { get; internal set; }
		internal string Path { get; set; }
		internal LazyAvailability LocalAvailability { get; set; }
		internal CachedAssetBundle CachedAssetBundle => new CachedAssetBundle(NameWithVariant, Hash);
		internal bool IsCached => !IsBuiltIn && Caching.IsVersionCached(CachedAssetBundle);

		internal static string CurrentCreatingBundleName { get; set; }

		/// <summary>
		/// The name comes from a static value that the creator must set just before construction;
		/// the value is cleared straight away, so each name is used by exactly one instance.
		/// </summary>
		internal LazyBundle()
		{
			BundleName = CurrentCreatingBundleName;
			CurrentCreatingBundleName = null;
		}

		/// <summary>
		/// Acquire the bundle and start loading it.
		/// </summary>
		/// <param name="handle">The handle associated with the result.</param>
		/// <param name="listener">The listener to notify on completion.</param>
		public void Acquire(ref Handle handle, ILazyListener listener = null) => base.Acquire(ref handle, listener);

		/// <summary>
		/// Release a reference of the bundle and unload it if necessary.
		/// </summary>
		/// <param name="handle">The handle associated with the result.</param>
		/// <param name="listener">The listener that was passed to Acquire.</param>
		public void Release(ref Handle handle, ILazyListener listener = null) => base.Release(ref handle, listener);

		/// <summary>
		/// While a handle exists, a request is made only if nothing is loaded or pending and no
		/// download is in flight. Without a handle, as in a prefetch from a request level, a
		/// request is made only when nothing is available at all.
		/// </summary>
		internal bool ShouldRequest => m_handle is Handle h ? !h.IsLoaded && m_request == null : Availability == LazyAvailability.None;

		internal void Request()
		{
			if (!ShouldRequest)
			{
				return;
			}
			Development.LogFormat("Will request '{0}' ({1})", Path, LocalAvailability);
			
			Singleton<BundleManager>.Instance.WillRequest(this);
			
			// If a bundle fetched earlier without a handle is waiting in BundleCache, it is reused
			// and no new request is started.
			AssetBundle bundle = BundleCache.Pop(Path);
			if (bundle != null)
			{
				Debug.LogError($"断点 Request + {Path}");
				OnBundleLoaded(bundle);
                return;
			}
			// A non-built-in bundle that is already in Unity's cache is loaded from there with CRC
			// 0, which skips the CRC check. If that cached load fails, OnBundleLoaded clears the
			// cache and repeats the request with the real CRC.
			m_requestFromCache = !IsBuiltIn && LocalAvailability == LazyAvailability.Available;
			m_request = Singleton<BundleManager>.Instance.Downloader.RequestAssetBundle(
				Path, IsBuiltIn ? (CachedAssetBundle?)null : CachedAssetBundle,
				m_requestFromCache ? 0 : CRC,
				IsBuiltIn ? BundleDownloader.RequestType.BuiltIn : BundleDownloader.RequestType.Remote,
				OnBundleLoaded);
			// The request is now in flight, so this marks a bundle that is not cached as
			// Incomplete.
			RefreshAvailability();
		}

		internal void RefreshAvailability(bool deleteOtherFromCache = false)
		{
			// The availability is rebuilt from scratch. A built-in bundle is set to Available, but
			// because IsCached is false for built-ins, an in-flight request drops it back to
			// Incomplete.
			LocalAvailability = LazyAvailability.None;
			if (deleteOtherFromCache)
			{
				Caching.ClearOtherCachedVersions(NameWithVariant, Hash);
			}
			if (IsBuiltIn)
			{
				LocalAvailability = LazyAvailability.Available;
			}
			if (IsCached)
			{
				// Marking the bundle as used updates its last-used time in Unity's cache.
				Caching.MarkAsUsed(CachedAssetBundle);
				LocalAvailability = LazyAvailability.Available;
				return;
			}
			if (m_request != null)
			{
				LocalAvailability = LazyAvailability.Incomplete;
			}
		}

		internal void OnBundleLoaded(AssetBundle bundle)
		{
			m_request = null;
			if (bundle == null)
			{
				// Only one retry is possible. Clearing every cached version makes
				// LocalAvailability None, so the second Request goes remote with the CRC check and
				// leaves m_requestFromCache false.
				if (m_requestFromCache)
				{
					m_requestFromCache = false;
					Caching.ClearAllCachedVersions(NameWithVariant);
					RefreshAvailability();
					Request();
					return;
				}
				AM.BundleSystem.Development.LogErrorFormat("Failed to request '{0}' ({1})", Path, LocalAvailability);
				Singleton<BundleManager>.Instance.FailedRequest(this);
				(m_handle as Handle)?.OnBundleLoaded(null);
				return;
			}
			RefreshAvailability();
			bundle.name = Path;
			Development.LogFormat("Did request '{0}' ({1})", Path, LocalAvailability);
			Singleton<BundleManager>.Instance.DidRequest(this);
			if(m_handle is Handle h)
			{
				h.OnBundleLoaded(bundle);
				return;
			}
			// When no handle is waiting, the bundle is kept for the next Request to pick up from
			// BundleCache.
			BundleCache.Push(bundle);
		}

		internal void ForceRelease()
		{
			(m_handle as Handle)?.ForceUnload();
		}

		protected override LazyObject.Handle CreateHandle() => new Handle(this);

		protected override void OnRequestLevelChanged()
		{
			// The level is pushed to direct dependencies, which push it on to their own, so a
			// whole dependency chain starts fetching together.
			for (var i = 0; i < DirectDependencies.Length; ++i)
			{
				DirectDependencies[i].BumpRequestLevel(RequestLevel);
			}
			if (RequestLevel >= LazyRequestLevel.Request)
			{
				Request();
			}
		}

		public sealed class Handle : LazyObject.Handle, ILazyListener
		{
			internal BundleProxy Proxy => (BundleProxy)LoadedObject;
			
			public LazyBundle Lazy => (LazyBundle)base.Lazy;

			/// <summary>
			/// This is true as soon as the bundle arrives, even before the dependencies finish, and
			/// it stops Request from being issued twice.
			/// </summary>
			internal bool IsLoaded => Proxy != null || m_pendingBundle != null;
			
			private Handle[] m_directDependencies;
			private AssetBundle m_pendingBundle;

			public Handle(LazyBundle lazy)
				: base(lazy)
			{ }
			
			/// <summary>
			/// These members all forward to Proxy, which is set only when the handle completes, so
			/// they require a loaded handle.
			/// </summary>
			public bool Contains(string name)
			{
				return Proxy.Contains(name);
			}

			public string[] GetAllAssetNames()
			{
				return Proxy.GetAllAssetNames();
			}

			public string[] GetAllScenePaths()
			{
				return Proxy.GetAllScenePaths();
			}

			public BundleLoadAllRequest LoadAllAssetsAsync()
			{
				return HandleRequest(Proxy.LoadAllAssetsAsync());
			}

			public BundleLoadAllRequest LoadAllAssetsAsync(Type type)
			{
				return HandleRequest(Proxy.LoadAllAssetsAsync(type));
			}

			public BundleLoadAllRequest LoadAllAssetsAsync<T>() where T : UnityEngine.Object
			{
				return HandleRequest(Proxy.LoadAllAssetsAsync<T>());
			}

			public BundleLoadRequest LoadAssetAsync(string name)
			{
				return HandleRequest(Proxy.LoadAssetAsync(name));
			}

			public BundleLoadRequest LoadAssetAsync(string name, Type type)
			{
				return HandleRequest(Proxy.LoadAssetAsync(name, type));
			}

			public BundleLoadRequest LoadAssetAsync<T>(string name) where T : UnityEngine.Object
			{
				return HandleRequest(Proxy.LoadAssetAsync<T>(name));
			}

			public BundleLoadWithSubRequest LoadAssetWithSubAssetsAsync(string name)
			{
				return HandleRequest(Proxy.LoadAssetWithSubAssetsAsync(name));
			}

			public BundleLoadWithSubRequest LoadAssetWithSubAssetsAsync(string name, Type type)
			{
				return HandleRequest(Proxy.LoadAssetWithSubAssetsAsync(name, type));
			}

			public BundleLoadWithSubRequest LoadAssetWithSubAssetsAsync<T>(string name) where T : UnityEngine.Object
			{
				return HandleRequest(Proxy.LoadAssetWithSubAssetsAsync<T>(name));
			}

			protected override void Load()
			{
				Development.LogFormat("Will load '{0}'", Lazy.Path);
				
				// Each dependency is acquired with this handle as listener, so its completion
				// calls OnLazyLoaded. The bundle's own request is started after that.
				m_directDependencies = new Handle[Lazy.DirectDependencies.Length];
				for (int i = 0; i < m_directDependencies.Length; ++i)
				{
					Lazy.DirectDependencies[i].Acquire(ref m_directDependencies[i], this);
				}

				Lazy.Request();
			}

			protected override void Unload()
			{
				Development.LogFormat("Unloading '{0}'", Lazy.Path);
				
				if (m_pendingBundle != null)
				{
					// A bundle still waiting on dependencies is returned to BundleCache for reuse,
					// not dropped.
					BundleCache.Push(m_pendingBundle);
					m_pendingBundle = null;
				}
				ForceUnload();

				for (var i = 0; i < m_directDependencies.Length; ++i)
				{
					Lazy.DirectDependencies[i].Release(ref m_directDependencies[i], this);
				}
				m_directDependencies = null;
			}

			internal void ForceUnload()
			{
				Proxy?.Unload();
			}

			internal bool AreDirectDependenciesLoaded()
			{
				// Before Load or after Unload there are no dependency handles to check; with an
				// empty array, All returns true.
				if (m_directDependencies == null)
				{
					return false;
				}
				return m_directDependencies.All(d => d.Done);
			}

			internal void OnBundleLoaded(AssetBundle bundle)
			{
				if (bundle == null)
				{
					OnError("Bundle is not available");
					return;
				}
				m_pendingBundle = bundle;
				CompleteIfAllDone();
			}

			internal void OnComplete(BundleProxy proxy)
			{
				Development.LogFormat("Did load '{0}'", Lazy.Path);
				NotifyComplete(proxy);
			}

			internal void OnError(string message)
			{
				AM.BundleSystem.Development.LogErrorFormat("Failed to load '{0}': {1}", Lazy.Path, message);
				NotifyError(message);
			}
			
			/// <summary>
			/// A dependency can finish before or after the bundle itself, so both paths run the
			/// same completion check.
			/// </summary>
			void ILazyListener.OnLazyLoaded(LazyObject.Handle handle)
			{
				CompleteIfAllDone();
			}

			private T HandleRequest<T>(T request) where T : BundleRequest
			{
				request.Acquire(Lazy);
				return request;
			}

			private void CompleteIfAllDone()
			{
				if (m_pendingBundle != null && AreDirectDependenciesLoaded())
				{
					OnComplete(new BundleDefaultProxy(m_pendingBundle));
					// The pending bundle is cleared here so that a later dependency callback
					// cannot complete the handle a second time.
					m_pendingBundle = null;
				}
			}
		}
	}
}
