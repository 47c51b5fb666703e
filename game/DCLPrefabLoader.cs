/*
 * Streams one lazily loaded prefab as a child object. Entering the buffer zone acquires a handle
 * so the asset starts loading, and entering the view instantiates it. Leaving both destroys the
 * instance and releases the handle, unless m_neverUnload is set. Because the asset can arrive
 * later, OnLazyLoaded finishes the instantiation if the object is still Loaded, or in Buffer with
 * m_loadOnPreload set.
 */
using AM.LazySystem;
using UnityEngine;
using UnityEngine.Events;

public class DCLPrefabLoader : DCLStaticObject, ILazyListener
{
    private AM.LazySystem.LazyAsset<GameObject>.Handle m_handle;

    [Header("Prefab data")]
    [Tooltip("Prefab to load.")]
    [SerializeField]
    private LazyPrefab m_lazyPrefab;

    private GameObject m_loadedPrefab;

    [Tooltip("Keep prefab loaded indefinitely?")]
    [SerializeField]
    private bool m_neverUnload;

    [Tooltip("Instantiate prefab immediately after loading?")]
    [SerializeField]
    private bool m_loadOnPreload = true;

    [Header("Events")]
    [SerializeField]
    private UnityEvent OnLoaded;

    [SerializeField]
    private UnityEvent OnUnloaded;

    /// <summary>
    /// A handle whose Asset is still null counts as not acquired: the request is in flight.
    /// </summary>
    private bool Acquired => m_handle != null && m_handle.Asset != null;

    private bool Loaded => m_loadedPrefab != null;

    public void OnLazyLoaded(LazyObject.Handle handle)
    {
        if (!string.IsNullOrEmpty(handle.Error))
        {
            DevelopmentBase<Development>.LogError($@"Error while loading lazy prefab {m_lazyPrefab.name} by DCLPrefabLoader. GameObject {gameObject.name}.", gameObject);
            return;
        }

        if ((handle as LazyAsset<GameObject>.Handle).Asset == null)
        {
            DevelopmentBase<Development>.LogError($@"Error while loading lazy prefab {m_lazyPrefab.name} by DCLPrefabLoader - no prefab was loaded. GameObject {gameObject.name}.", gameObject);
            return;
        }

        // State is read again here because it may have changed while the asset loaded; an object
        // that is Unloaded by now gets no instance.
        if (State == DCLObjectState.Loaded
            || (State == DCLObjectState.Buffer && m_loadOnPreload))
        {
            Load();
        }
    }

    private void OnDestroy()
    {
        m_handle?.Lazy.Release(ref m_handle);
    }

    protected override void HandleUnload(DCLObjectState previousState)
    {
        if (m_neverUnload)
            return;
        Release();
    }

    protected override void HandlePreload(DCLObjectState previousState)
    {
        // Coming back from Loaded, Acquire returns early because the handle exists, so the
        // instance stays alive inside the buffer zone.
        Acquire();
    }

    protected override void HandleLoad(DCLObjectState previousState)
    {
        // With no handle, Acquire starts loading and OnLazyLoaded instantiates later. With a
        // pending handle, Acquire returns early and OnLazyLoaded still instantiates. With the
        // asset ready, the prefab is instantiated now unless it already exists.
        if (!Acquired)
            Acquire();
        else if (!Loaded)
            Load();
    }

    private void Acquire()
    {
        // One handle per loader, so repeated preload calls never acquire twice.
        if (m_handle != null) 
            return;

        if (m_lazyPrefab == null)
        {
            DevelopmentBase<Development>.LogWarning("Unassigned LazyPrefab!", gameObject);
            return;
        }

        m_lazyPrefab.Acquire(ref m_handle, this);
    }

    private void Release()
    {
        Unload();
        m_handle?.Lazy.Release(ref m_handle);
        // Cleared so the next Acquire requests a fresh handle instead of returning early.
        m_handle = null;
    }

    private void Load()
    {
        if (m_handle == null || m_handle.Asset == null)
        {
            DevelopmentBase<Development>.LogError("No loaded prefab to instantiate!", gameObject);
            return;
        }
        if (m_loadedPrefab != null)
        {
            DevelopmentBase<Development>.LogError("Attempting to load duplicate prefab!", gameObject);
            return;
        }

        // Parented to this transform so the instance moves with the loader.
        m_loadedPrefab = Instantiate(m_handle.Asset, transform);
        OnLoaded?.Invoke();
    }

    private void Unload()
    {
        if (m_loadedPrefab != null)
        {
            Destroy(m_loadedPrefab);
        }
        m_loadedPrefab = null;
        // OnUnloaded fires even when no instance existed.
        OnUnloaded?.Invoke();
    }
}
