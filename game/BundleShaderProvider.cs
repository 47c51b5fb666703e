/*
 * Loads shaders from asset bundles during singleton initialization and serves them by name.
 * OnInitialize keeps the entries that have both an asset name and a bundle name, and acquires one
 * handle per distinct bundle. Once every handle is done, it issues one async load per entry and
 * maps each loaded shader under its ShaderName. Find reads that map and returns null until it
 * exists. OnRestart clears the map and releases every acquired bundle handle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AM;
using AM.BundleSystem;
using AM.SceneSystem;
using UnityEngine;

/// <summary>
/// Provides bundle shaders for usage.
/// Usage:
/// 1 - Fill shader infos within this element.
/// 2 - Add Shader Variants element to the load order.
/// 3 - Use Find (providing Bundle Shader name) to discover needed bundle shader asset.
/// </summary>
public class BundleShaderProvider : Singleton<BundleShaderProvider>, ISceneLoadingElement
{
    /// <summary>
    /// One serialized shader entry. LazyBundleHandle is filled in at runtime, not in the inspector.
    /// </summary>
    [Serializable]
    private struct BundleShader
    {
        public string ShaderAssetName;
        public string ShaderName;
        public string BundleName;

        [HideInInspector]
        public LazyBundle.Handle LazyBundleHandle;
    }

    [DevelopmentChannel("BundleShaderProvider", Color = "magenta")]
    internal class Development : DevelopmentBase<Development>
    {
    }

    [SerializeField]
    private BundleShader[] m_shaders;
    /// <summary>
    /// Maps ShaderName to the loaded shader. It stays null when no entries are serialized, so Find
    /// then returns null.
    /// </summary>
    private Dictionary<string, Shader> m_loadedShaders;
    /// <summary>
    /// Holds one handle per distinct bundle; they are acquired in OnInitialize and released in
    /// OnRestart.
    /// </summary>
    private Dictionary<LazyBundle, LazyBundle.Handle> m_bundles;

    // Singleton:

    protected override IEnumerator OnInitialize()
    {
        // Prepare shader infos:
        if (m_shaders != null && m_shaders.Length > 0)
        {
            // Collect valid shaders:
            var validInfos = m_shaders.Where(bs => !string.IsNullOrWhiteSpace(bs.ShaderAssetName) &&
                                                   !string.IsNullOrWhiteSpace(bs.BundleName)).ToArray();

            // Collect bundles:
            var bundlesNames = validInfos.Select(bs => bs.BundleName).Distinct().ToList();

            // Both managers must be ready before BundleManager.Instance is used below.
            yield return BundleManager.WaitUntilInitialized();
            yield return BundleContainer.WaitUntilInitialized();

            // Collect bundle lazy-objects:
            m_bundles = new Dictionary<LazyBundle, LazyBundle.Handle>();
            // The names are distinct, so a bundle shared by several shaders is acquired once. For
            // example, three entries spread over two bundles give two acquisitions.
            foreach (var bundleName in bundlesNames)
            {
                // Acquire bundle lazy-object:
                var lazyBundle = BundleManager.Instance.GetBundle(bundleName);
                if (lazyBundle == null)
                {
                    Development.LogError("Can not acquire bundle " + bundleName + " - not found!");
                    continue;
                }

                Development.Log("Will acquire shader bundle - " + lazyBundle.BundleName);
                LazyBundle.Handle lazyHandle = null;
                // Acquire fills the handle through ref, and the loop below polls that handle's
                // Done flag.
                lazyBundle.Acquire(ref lazyHandle);
                m_bundles.Add(lazyBundle, lazyHandle);
            }

            // Wait all bundles to finally load:
            while (m_bundles.Values.Any(h => !h.Done))
                yield return null;

            // Map loadables to corresponding loaded bundles:
            for (var i = 0; i < validInfos.Length; i++)
            {
                // BundleShader is a struct, so the element is copied out, updated and written back
                // to the array.
                var loadable = validInfos[i];
                // Null when the bundle was not found; such entries are skipped when loading
                // below.
                loadable.LazyBundleHandle = m_bundles.Values.FirstOrDefault(h => h.Lazy.BundleName.Equals(loadable.BundleName));
                validInfos[i] = loadable;
            }

            Development.Log(string.Format("Trying to load {0} shaders from bundles", validInfos.Length));

            // Load all shaders at once:
            var loadRequests = new List<BundleLoadRequest>();
            m_loadedShaders = new Dictionary<string, Shader>();
            foreach (var loadable in validInfos)
            {
                if (loadable.LazyBundleHandle == null)
                    continue;
                var request = loadable.LazyBundleHandle.LoadAssetAsync<Shader>(loadable.ShaderAssetName);
                // The callback captures this iteration's entry. A null asset is not mapped, so the
                // loaded count can be lower than requested. A repeated ShaderName would make
                // Dictionary.Add throw.
                request.OnComplete = req =>
                {
                    var loadReq = req as BundleLoadRequest;
                    if (loadReq.Asset == null)
                        return;

                    Shader shader = loadReq.Asset as Shader;
                    m_loadedShaders.Add(loadable.ShaderName, shader);
                };
                loadRequests.Add(request);
            }

            // Wait all requests to finally load:
            while (loadRequests.Any(r => !r.IsDone))
                yield return null;

            // For example, five valid entries with one missing asset log "Loaded 4 shaders out of
            // 5".
            Development.Log(string.Format("Loaded {0} shaders out of {1} requested.",
                m_loadedShaders.Count, validInfos.Length));

            validInfos = null;
            bundlesNames = null;
            loadRequests = null;
        }

        // Runs after all loading, whether or not any shaders were configured.
        yield return base.OnInitialize();
    }

    protected override IEnumerator OnRestart(RestartMode mode)
    {
        // The base restart runs only for the default mode, while the cleanup below runs for every
        // mode.
        if (mode == default(RestartMode))
            yield return base.OnRestart(mode);

        // Clean resources:
        if (m_loadedShaders != null)
            m_loadedShaders.Clear();

        // Release bundle handles:
        if (m_bundles == null)
            yield break;
        // Release takes its argument by ref, and a foreach variable cannot be passed by ref, so a
        // local copy is passed.
        foreach (var handle in m_bundles.Values)
        {
            var tempHandle = handle;
            handle.Lazy.Release(ref tempHandle);
        }
        m_bundles.Clear();
    }

    // Provider:

    public Shader Find(string shaderName)
    {
        if (m_loadedShaders == null)
            return null;

        Development.Log("Requested bundle shader: " + shaderName);

        Shader shader;
        // An unknown name logs a warning and returns null, because TryGetValue leaves the shader
        // null.
        if (m_loadedShaders.TryGetValue(shaderName, out shader))
            Development.Log("Providing bundle shader: " + shaderName);
        else
            Development.LogWarning("Bundle shader not found: " + shaderName);

        return shader;
    }

    // Loading Element:

    public bool IsLoading()
    {
        // Reports loading until the singleton is initialized.
        return !Initialized;
    }
}
