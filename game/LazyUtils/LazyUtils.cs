/*
 * Wraps prefabs delivered by the lazy system so callers can request, wait for and release them
 * through a handle. LazyPrefabLoader acquires a handle from its LazyPrefab and registers itself as
 * the listener. When the lazy system reports a load for that same handle, the loader runs a
 * virtual hook and tells SceneLoader a download finished. AutoLazyPrefabLoader starts loading in
 * its constructor and also acts as an enumerator that keeps running until the hook fires, so a
 * coroutine can wait on it. AutoLazyPrefabInstance also instantiates the asset under a parent.
 */
using System.Linq;
using AM.BundleSystem;
using AM.LazySystem;
using AM.Utils;
using UnityEngine;
using System.Collections;

namespace LazyUtils
{
public static class LazyUtils
{
	/// <summary>
	/// Returns null for a null reference, and also when the wrapped meta object is not a T, because
	/// of the as-cast.
	/// </summary>
	public static T GetMetaObject<T>(this LazyMetaObject lazy) where T : AM.MetaSystem.MetaObject
	{
		if (lazy == null)
			return null;

		return lazy.MetaObject as T;
	}
}
public class LazyPrefabLoader : AM.LazySystem.ILazyListener
{
	#region data

	LazyPrefab m_lazyPrefab;
	/// <summary>
	/// Stays null until Load acquires it; both Loading and the double-load guard in Load test it.
	/// </summary>
	LazyPrefab.Handle m_handle;

	public GameObject Asset
	{
		get { return m_handle.Asset; }
	}

	public bool Available
	{
		get { return m_lazyPrefab.Availability == LazyAvailability.OnDevice; }
	}

	public virtual bool Loading
	{
		// True from the moment a handle exists until the prefab reports OnDevice.
		get { return m_handle != null && !Available; }
	}

	#endregion

	public LazyPrefabLoader(LazyPrefab lazyPrefab)
	{
		m_lazyPrefab = lazyPrefab;
	}

	public void Load()
	{
		if (m_handle != null)
		{
			Debug.LogError("Trying to load already loaded prefab " + m_lazyPrefab.Path);
			return;
		}

		// Availability is read before Acquire, so both flags describe the state at the moment of
		// the request. They decide whether SceneLoader hears about a download start.
		bool needToDownload = m_lazyPrefab.Availability == LazyAvailability.NotPresent;
		bool needToUnpack = m_lazyPrefab.Availability == LazyAvailability.Archived;

		if (needToDownload)
		{
            var lazybundle = (m_lazyPrefab.Loader as LazyBundleLoader).LazyBundle;
            // A missing built-in bundle is logged as an error with its dependency names; any other
            // missing bundle is only logged.
            if(lazybundle.IsBuiltIn)
            {
                var deps = lazybundle.Dependencies.Select(d=>d.BundleName+", ").ToArray();
                var depsStr = string.Concat(deps);
                Debug.LogError("LazyPrefabLoader: loading builtin but not present prefab " + m_lazyPrefab.Path +", dependent on (" + depsStr+")");
            }
            else
            {
                Development.Log("LazyPrefabLoader: loading not present prefab " + m_lazyPrefab.Path);
            }
        }

		// Passing this as the listener is what makes the lazy system call OnLazyLoaded back.
		m_lazyPrefab.Acquire(ref m_handle, this);
		if(needToUnpack || needToDownload)
			SceneLoader.OnLazyDownloadStart();
	}

	public void OnLazyLoaded(LazyObject.Handle handle)
	{
		// Ignores load notifications for handles other than the one this loader holds.
		if (handle != m_handle)
			return;

		if (m_lazyPrefab.Availability != LazyAvailability.OnDevice)
			Debug.LogError(string.Format("Prefab {0} loaded but not ready ({1})(?).", m_lazyPrefab.Path, m_lazyPrefab.Availability));

		// The subclass hook runs before SceneLoader is notified.
		OnLazyLoaded();
		SceneLoader.OnLazyDownloadFinish();
	}

	protected virtual void OnLazyLoaded()
	{
	}

	public void Release()
	{
		if (m_handle != null)
			m_lazyPrefab.Release(ref m_handle, this);
	}

	// this method should be called when lazy object is not actually needed currently, but can possibly be requested in future
	public void DownloadInBackground()
	{
		if (m_lazyPrefab.Availability == LazyAvailability.OnDevice)
			Development.Log("LazyPrefabLoader: requested lazy prefab and already on device " + m_lazyPrefab.Path + " (" + m_lazyPrefab.Availability + ")");
		else
			Development.Log("LazyPrefabLoader: requested lazy prefab and not present " + m_lazyPrefab.Path + " (" + m_lazyPrefab.Availability + ")");

		// Only raises the request level and acquires no handle, so Asset and Loading are
		// unaffected.
		m_lazyPrefab.BumpRequestLevel(LazyRequestLevel.BackgroundDownload);
	}
}

public class AutoLazyPrefabLoader : LazyPrefabLoader, IEnumerator
{
	bool m_lazyLoaded = false;

	public AutoLazyPrefabLoader(LazyPrefab lazyPrefab) : base(lazyPrefab)
	{
		Load();
	}

	protected override void OnLazyLoaded()
	{
		m_lazyLoaded = true;
	}

	object IEnumerator.Current
	{
		get
		{
			return null;
		}
	}

	bool IEnumerator.MoveNext()
	{
		// Returns true until the hook has run. A Unity coroutine that yields this object therefore
		// waits one frame per step (Current is null) until the load completes.
		return m_lazyLoaded == false;
	}

	void IEnumerator.Reset()
	{
	}
}

public class AutoLazyPrefabInstance : AutoLazyPrefabLoader
{
	Transform m_parent;
	public GameObject Instance { get; private set; }

	public AutoLazyPrefabInstance(LazyPrefab lazyPrefab, Transform parent) : base(lazyPrefab)
	{
		m_parent = parent;
	}

	protected override void OnLazyLoaded()
	{
		// Instantiates before the base hook sets the loaded flag, so Instance is already assigned
		// when enumeration ends.
		Instance = GameObject.Instantiate(Asset, m_parent);
		base.OnLazyLoaded();
	}
}
}
