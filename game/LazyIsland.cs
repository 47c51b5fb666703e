/*
 * Manages one island's visuals through a loader for the island prefab, an optional placeholder
 * loader and loaders for extra assets. ShowIsland and ShowPlaceholder hide one loader and show the
 * other. Loading reports whether a visible island is still waiting for its instance or an extra
 * asset is loading, and IslandManager uses that as its scene loading state.
 */
using System.Linq;
using UnityEngine;

public class LazyIsland : MonoBehaviour
{
    /// <summary>
    /// When shown, it instantiates under the given parent. A given ordinary prefab is used
    /// directly; otherwise the lazy prefab is loaded and instantiated in OnLazyLoaded.
    /// </summary>
    private class LazyIslandInstance : LazyUtils.LazyPrefabLoader
    {
        private Transform m_parent;
        private GameObject m_instance;

        private GameObject m_ordinaryPrefab;

        public bool Visible { get; private set; }
       
        /// <summary>
        /// A hidden instance never counts as loading.
        /// </summary>
        public override bool Loading => Visible && m_instance == null;

        public LazyIslandInstance(AM.LazySystem.LazyPrefab lazyPrefab, GameObject ordinaryPrefab, Transform parent) : base(lazyPrefab)
        {
            m_parent = parent;
            m_ordinaryPrefab = ordinaryPrefab;
        }

        public void Show()
        {
            if (Visible)
                return;

            Visible = true;

            if (m_ordinaryPrefab != null)
            {
                if (null == m_instance && Visible)
                    m_instance = Instantiate(m_ordinaryPrefab, m_parent);
            }
            else
                Load();
        }

        protected override void OnLazyLoaded()
        {
            // The load can finish after Hide. The Visible check keeps a hidden island from being
            // instantiated, and the m_instance check avoids a duplicate.
            if (null == m_instance && Visible)
                m_instance = Instantiate(Asset, m_parent);
        }

        public void Hide()
        {
            Visible = false;

            if (null != m_instance)
                DestroyObject(m_instance);
        }
    }

    [SerializeField]
    private GameObject m_ordinaryIslandPrefab;

    [SerializeField]
    private AM.LazySystem.LazyPrefab m_islandPrefab;

    [SerializeField]
    private AM.LazySystem.LazyPrefab m_placeholderPrefab;

    [SerializeField]
    private Transform m_parent;

    [SerializeField]
    private AM.LazySystem.LazyPrefab[] m_additionalAssets;

    private LazyIslandInstance m_islandLoader;
    
    private LazyIslandInstance m_placeholderLoader;

    private LazyUtils.LazyPrefabLoader[] m_assetLoaders;

    public bool Visible => m_islandLoader.Visible;

    public bool Loading
    {
        get
        {
            if (!m_islandLoader.Loading)
                return m_assetLoaders?.Any(l => l.Loading) ?? false;
            return true;
        }
    }

    public string Path => m_islandPrefab.Path;

    private Transform IslandParent => (null != m_parent) ? m_parent : transform;

    private void Awake()
    {
        if (null != m_islandPrefab)
            m_islandLoader = new LazyIslandInstance(m_islandPrefab, m_ordinaryIslandPrefab, IslandParent);

        // When an ordinary prefab is set, no placeholder loader is created, so ShowPlaceholder
        // only hides the island.
        if (null != m_placeholderPrefab && m_ordinaryIslandPrefab == null)
            m_placeholderLoader = new LazyIslandInstance(m_placeholderPrefab, null, IslandParent);

        // Preinstalled assets are skipped; only the others get loaders.
        m_assetLoaders = m_additionalAssets.Where(p => p.Availability != AM.LazySystem.LazyAvailability.Preinstalled).Select(p => new LazyUtils.LazyPrefabLoader(p)).ToArray();
    }

    private void OnDestroy()
    {
        m_islandLoader?.Release();
        m_placeholderLoader?.Release();

        if (m_assetLoaders != null)
        {
            foreach (var loader in m_assetLoaders)
                loader.Release();
        }
    }

    public void ShowIsland()
    {
        m_placeholderLoader?.Hide();
        m_islandLoader?.Show();
        // Only extra assets that are not yet Available are asked to load.
        foreach (var loader in m_assetLoaders)
        {
            if (!loader.Available)
                loader.Load();
        }
    }

    public void ShowPlaceholder()
    {
        m_islandLoader?.Hide();
        m_placeholderLoader?.Show();
    }

    public void DownloadInBackground()
    {
        m_islandLoader?.DownloadInBackground();
        foreach (var loader in m_assetLoaders)
            loader.DownloadInBackground();
    }
}
