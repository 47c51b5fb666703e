/*
 * Singleton that owns one acquired handle for each bundle it is asked to keep loaded, keyed by the
 * bundle. Acquire and Release keep the dictionary and the bundle's own acquire/release calls
 * paired. On a full restart, every held bundle is released and the restart hook removes itself.
 */
using System.Collections.Generic;
using System.Linq;
using AM;
using AM.BundleSystem;
using AM.LazySystem;
using UnityEngine;

[StaticPrefab("Assets/_Prefabs/Singletons/(Singleton)BundleContainer.prefab")]
public class BundleContainer : Singleton<BundleContainer>
{
	public IEnumerable<LazyBundle> Bundles => m_bundleHandles.Keys;

	/// <summary>
	/// True while any held handle is not Done; an empty container reports false.
	/// </summary>
	public bool IsLoading => m_bundleHandles.Values.Any(h => !h.Done);

	private readonly Dictionary<LazyBundle, LazyBundle.Handle> m_bundleHandles = new Dictionary<LazyBundle, LazyBundle.Handle>();

	protected override void OnAfterInitialize()
	{
		System.Action<RestartMode> restartHandler = null;

		// The handler is declared as null first so the lambda can refer to itself and unsubscribe
		// after its first full restart.
		restartHandler =  mode =>
		{
			if(mode != RestartMode.Full)
				return;
			
			ReleaseAll();
			App.OnWillRestart -= restartHandler;
		};
		
		App.OnWillRestart += restartHandler;
	}

	public void Acquire(params LazyBundle[] bundles)
	{
		foreach (var bundle in bundles)
		{
			// Null entries and bundles that are already held are skipped, so repeating Acquire for
			// a bundle acquires it only once.
			if (bundle == null || m_bundleHandles.ContainsKey(bundle))
			{
				continue;
			}

			LazyBundle.Handle handle = null;
			bundle.Acquire(ref handle);
			m_bundleHandles.Add(bundle, handle);
		}
	}

	public void Release(params LazyBundle[] bundles)
	{
		foreach (var bundle in bundles)
		{
			// Releasing a bundle that is not held does nothing, so extra releases are harmless.
			if (bundle == null || !m_bundleHandles.ContainsKey(bundle))
			{
				continue;
			}

			LazyBundle.Handle handle = m_bundleHandles[bundle];
			bundle.Release(ref handle);
			m_bundleHandles.Remove(bundle);
		}
	}

	public void ReleaseAll()
	{
		// The keys are copied into an array first because Release removes entries from the
		// dictionary while it loops.
		Release(m_bundleHandles.Keys.ToArray());
	}
}
