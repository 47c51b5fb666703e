/*
 * Loads assets for LazyAsset handles from a single named bundle. It holds the bundle only while at
 * least one asset handle is registered. The first LoadAsset acquires the bundle; later calls
 * either wait or load right away. When the bundle finishes, OnLazyLoaded either loads or fails
 * every registered asset.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using AM.LazySystem;

namespace AM.BundleSystem
{
	public class LazyBundleLoader : LazyLoader, ILazyListener
	{
		[SerializeField] string m_bundleName;

		private readonly HashSet<LazyAsset.Handle> m_assets = new HashSet<LazyAsset.Handle>();
		private LazyBundle m_lazy;

		public string BundleName => m_bundleName;

		public LazyBundle LazyBundle
		{
			// The bundle is resolved once by name through BundleManager and then cached. It throws
			// if the name is empty or no bundle matches.
			get
			{
				if (m_lazy != null)
				{
					return m_lazy;
				}

				if (String.IsNullOrEmpty(m_bundleName))
				{
					throw new ArgumentException($"LazyBundleLoader '{ name }' with empty BundleName");
				}

				m_lazy = Singleton<BundleManager>.Instance.GetBundle(m_bundleName);
				if (m_lazy == null)
				{
					throw new InvalidOperationException($"LazyBundleLoader '{ name }' failed to find bundle '{ m_bundleName }'");
				}
				return m_lazy;
			}
		}
		
		private LazyBundle.Handle m_lazyHandle;

		public override LazyState State => LazyBundle.State;
		public override LazyAvailability Availability => LazyBundle.Availability;

		public override void LoadAsset(LazyAsset.Handle handle)
		{
			m_assets.Add(handle);
			
			if (WaitOrLoadBundle())
			{
				return;
			}

			LoadAssetFromBundle(handle);
		}

		public override void UnloadAsset(LazyAsset.Handle handle)
		{
			m_assets.Remove(handle);

			// When the last asset handle goes away, the bundle reference is released.
			if (m_lazyHandle != null && m_assets.Count == 0)
			{
				m_lazyHandle.Lazy.Release(ref m_lazyHandle, this);
			}
		}
		
		public void OnLazyLoaded(LazyObject.Handle handle)
		{
			if (m_lazyHandle != handle)
			{
				return;
			}

			if (handle.Error != null)
			{
				// A failed bundle makes every registered asset fail with the bundle's error.
				foreach (var asset in m_assets)
				{
					OnError(asset, handle.Error); 
				}
			}
			else
			{
				foreach (var asset in m_assets)
				{
					LoadAssetFromBundle(asset);
				}
			}
		}
		
		private bool WaitOrLoadBundle()
		{
			// Returns true while the bundle is not yet usable; the first call also acquires it,
			// and completion arrives through OnLazyLoaded.
			if (m_lazyHandle == null)
			{
				LazyBundle.Acquire(ref m_lazyHandle, this);
				return true;
			}
			return !m_lazyHandle.Done;
		}

		private void LoadAssetFromBundle(LazyAsset.Handle handle)
		{
			//LazyBundle.Handle
			var bundleHandle = m_lazyHandle;
			//BundleLoadRequest
			var request = bundleHandle.LoadAssetAsync(handle.Path, handle.AssetType);
			request.OnComplete += r =>
			{
				// Unity objects evaluate to false when they are null or destroyed, so a missing
				// asset goes to the error path.
				if (request.Asset)
				{
					OnComplete(handle, request.Asset);
				}
				else
				{
					base.OnError(handle, "Failed to load from bundle!");
				}
			};
		}

		protected override void OnRequestLevelChanged()
		{
			// The level is forwarded to the bundle, which passes it to its dependencies and may
			// start downloading.
			LazyBundle.BumpRequestLevel(RequestLevel);
		}
	}
}
