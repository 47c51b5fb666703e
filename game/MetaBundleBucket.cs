/*
 * Supplies meta objects by loading every MetaObject asset from one named asset bundle. LoadObjects
 * waits for the bundle manager, acquires a lazy handle, polls until it is done, then loads all
 * assets and casts them into the array. UnloadObjects drops the array and releases the handle.
 * Objects is null before loading finishes and after unloading.
 */
using System.Collections;
using System.Linq;
using AM.BundleSystem;
using AM.LazySystem;
using AM.MetaSystem;
using UnityEngine;

/// <summary>
/// Meta bucket for objects stored inside asset bundle
/// </summary>
public class MetaBundleBucket : MetaBucket, ILazyListener
{
	#region Config

	[SerializeField] private string m_bundleName;

	#endregion


	private LazyBundle.Handle m_handle;
	private MetaObject[]      m_objects;

	public override MetaObject[] Objects => m_objects;

	public override IEnumerator LoadObjects()
	{
		yield return BundleManager.WaitUntilInitialized();

		LazyBundle lb = BundleManager.Instance.GetBundle(m_bundleName);

		if (lb == null)
		{
			throw new System.NullReferenceException($"MetaBundleBucket: Failed to find LazyBundle '{m_bundleName}'");
		}

		// Passing this as listener pairs with the Release in UnloadObjects; completion is polled
		// through Done, not OnLazyLoaded.
		lb.Acquire(ref m_handle, this);

		while (!m_handle.Done)
			yield return null;

		BundleLoadAllRequest req = m_handle.LoadAllAssetsAsync<MetaObject>();

		yield return req;

		m_objects = req.Assets.Cast<MetaObject>().ToArray();
	}

	public override void UnloadObjects()
	{
		m_objects = null;

		if (m_handle != null)
		{
			m_handle.Lazy.Release(ref m_handle, this);
		}
	}

	public void OnLazyLoaded(LazyObject.Handle handle)
	{
	}
}
