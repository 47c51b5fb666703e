/*
 * Singleton that, while initializing, downloads the bundle manifest and turns it into one
 * LazyBundle per bundle name, choosing the variant that best matches the active variants. It
 * indexes those bundles by scene and wires their direct and transitive dependencies. It owns the
 * BundleDownloader and the flags holder the downloader writes to, answers lookup and progress
 * queries, and forwards request notifications to callback components on its GameObject. Each frame
 * it drains BundleCache. If no manifest arrives, it sets UpdateNeeded and InitializationFailed and
 * creates no bundles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using AM.BuildSystem;
using AM.LazySystem;
using AM.WebRequests;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;
using Profiler = UnityEngine.Profiling.Profiler;

namespace AM.BundleSystem
{
    public class BundleManager : Singleton<BundleManager>
    {
        public const string BundleVersionFile = "_version";
        public const string BundleBuiltInFile = "_builtIn";

        public const string BuiltInBundlesSubFolder = "/Bundles";
        public const string BuiltInExtension = ".resource";

        [SerializeField]
        private bool m_onlyBuiltInBundlesMode = true;

        /// <summary>
        /// Filled in OnInitialize; a variant's position here is its priority, and the lower index
        /// wins.
        /// </summary>
        private string[] m_activeVariants;

        private static string s_appVersion = string.Empty;

        private readonly Dictionary<string, LazyBundle> m_bundlesByName = new Dictionary<string, LazyBundle>();
        /// <summary>
        /// Maps every scene path in the manifest to its bundle; a scene listed by two bundles makes
        /// Dictionary.Add throw during initialization.
        /// </summary>
        private readonly Dictionary<string, LazyBundle> m_bundlesByScene = new Dictionary<string, LazyBundle>();
        private readonly FlagsHolder<BundleErrorFlags> m_errorFlags = new FlagsHolder<BundleErrorFlags>();

        private IEnumerable<IBundleManagerCallbacks> m_callbackReceivers;

        private static bool s_infoRegistered = false;

        public BundleErrorFlags ErrorFlags
        {
            get { return (BundleErrorFlags) m_errorFlags.Value; }
        }

        /// <summary>
        /// Handlers live in the same flags holder the downloader sets and clears.
        /// </summary>
        public event Action ErrorFlagsChanged
        {
            add { m_errorFlags.Add(value); }
            remove { m_errorFlags.Remove(value); }
        }

        public IEnumerable<LazyBundle> Bundles
        {
            get { return m_bundlesByName.Values; }
        }

        internal BundleDownloader Downloader { get; private set; }

        internal static string BuiltInBundlesPath
        {
            get { return Application.streamingAssetsPath + BuiltInBundlesSubFolder; }
        }

        /// <summary>
        /// Until OnInitialize records the app version, this yields "/version/current_.savable".
        /// </summary>
        internal static string CurrentVersionFileSubPath
        {
            get { return "/version/current_" + s_appVersion + ".savable"; }
        }

        internal static string CurrentVersionFilePath
        {
            get { return Application.persistentDataPath + CurrentVersionFileSubPath; }
        }

        public LazyBundle GetBundle(string bundleName)
        {
            LazyBundle result;
            m_bundlesByName.TryGetValue(bundleName, out result);
            return result;
        }

        public LazyBundle GetBundleWithScene(string scenePath)
        {
            LazyBundle result;
            m_bundlesByScene.TryGetValue(scenePath, out result);
            return result;
        }

        /// <summary>
        /// Linear scan by file name without extension, so "Assets/Scenes/Menu.unity" matches
        /// "Menu". When several paths share a name, the first enumerated wins. With no match, it
        /// returns null and an empty path.
        /// </summary>
        public LazyBundle GetBundleWithSceneName(string sceneName, out string scenePath)
        {
            foreach (var pair in m_bundlesByScene)
            {
                if (Path.GetFileNameWithoutExtension(pair.Key) == sceneName)
                {
                    scenePath = pair.Key;
                    return pair.Value;
                }
            }

            scenePath = string.Empty;
            return null;
        }

        /// <summary>
        /// Returns null, not an empty progress, when no required bundle is missing, so callers must
        /// check. ommitBuiltIn drops bundles shipped with the app.
        /// </summary>
        public BundleDownloadProgress GetProgressForAllRequiredNow(bool ommitBuiltIn = false)
        {
            var bundles = Bundles
                .Where(bundle => bundle.RequestLevel == LazyRequestLevel.Required)
                .Where(bundle => bundle.LocalAvailability != LazyAvailability.RemoteComplete)
                .Where(bundle => !ommitBuiltIn || !bundle.IsBuiltIn)
                .ToArray();

            if (bundles.Length == 0)
                return null;

            return new BundleDownloadProgress(bundles);
        }
        
        /// <summary>
        /// Selects remote bundles that are not complete and whose request level is Desired or
        /// higher by enum value; returns null when there are none.
        /// </summary>
        public BundleDownloadProgress GetProgressForAllDownloading()
        {
            var bundles = Bundles
                .Where(b => !b.IsBuiltIn && 
                            b.LocalAvailability != LazyAvailability.RemoteComplete && 
                            (int)b.RequestLevel >= (int)LazyRequestLevel.Desired)
                .ToArray();

            if (bundles.Length == 0)
                return null;

            return new BundleDownloadProgress(bundles);
        }
        

        protected override IEnumerator OnInitialize()
        {
            s_appVersion = Application.version;

            RegisterCallbackReceivers();

            RegisterInfo();

            yield return base.OnInitialize();

            var activeVariantsProvider = GetComponent<BundleVariantProvider>();
            if (activeVariantsProvider != null)
                m_activeVariants = activeVariantsProvider.GetActiveVariants();

            // Without a provider, or when it returns null, no variant is active, and every path
            // with a variant gets index -1.
            if (m_activeVariants == null)
                m_activeVariants = new string[0];

            BundleManifestProxy manifest = null;
            var bucketUrl = BundleConfig.Instance.BucketUrl;

            Downloader = gameObject.AddComponent<BundleDownloader>();
            Downloader.RemoteURL = bucketUrl;
            Downloader.RequireInternetConnection = BundleConfig.Instance.RequireInternetConnection;
            Downloader.ErrorFlags = m_errorFlags;

            if (manifest == null)
            {
                var manifestDownloader = new BundleManifestDownloader();
                yield return manifestDownloader.RequestManifest(Downloader, m_onlyBuiltInBundlesMode);
         
                manifest = manifestDownloader.Manifest;
                if (manifest == null)
                {
                    Debug.LogError("地址 manifest = null");
                }
            }

            UpdateNeeded = manifest == null;

            if (manifest == null)
            {
                Development.LogError("需要更新!", this);
                InitializationFailed = true;
                yield break;
            }

            // Each manifest path is parsed into name and variant, then grouped by name so all
            // variants of one bundle compete.
            var bundleGroups = manifest.GetAllAssetBundles()
                .Select(BuildBundleInfo)
                .ToArray()
                .GroupBy(info => info.Name);

            foreach (var @group in bundleGroups)
            {
                // Active variants sort by index and inactive ones (-1) go last. With active [sd,
                // hd], paths ui.hd and ui.sd get indices 1 and 0, so ui.sd is used.
                var info = @group.OrderBy(i => i.VariantIndex < 0 ? int.MaxValue : i.VariantIndex).First();

                if (group.Count() > 1 && info.VariantIndex < 0)
                    Development.LogWarning("None of bundle '" + info.Name + "' variants active! Will use random one!");

                LazyBundle.CurrentCreatingBundleName = info.Name;
                LazyBundle bundle = ScriptableObject.CreateInstance<LazyBundle>();
                bundle.BundleName = info.Name;
                bundle.Path = info.Path;
                bundle.Size = manifest.GetAssetBundleSize(info.Path);
                bundle.CRC = manifest.GetAssetBundleCRC(info.Path);
                bundle.IsBuiltIn = manifest.GetAssetBundleBuiltIn(info.Path);
                bundle.NameWithVariant = info.NameWithVariant;
                bundle.Hash = manifest.GetAssetBundleHash(info.Path);

                m_bundlesByName.Add(info.Name, bundle);

                foreach (var scene in manifest.GetScenes(info.Path))
                    m_bundlesByScene.Add(scene, bundle);
            }

            // Runs only after every bundle exists, because each dependency path is resolved to a
            // bundle by name; a name that was never created throws KeyNotFoundException.
            foreach (var pair in m_bundlesByName)
            {
                var bundle = pair.Value;
                bundle.DirectDependencies = manifest.GetDirectDependencies(bundle.Path)
                    .Select(BuildBundleInfo)
                    .Select(info => m_bundlesByName[info.Name])
                    .ToArray();
            }

            // Kept as a separate pass because the recursive walk reads other bundles'
            // DirectDependencies, which must all be set first.
            foreach (var pair in m_bundlesByName)
            {
                var bundle = pair.Value;
                bundle.Dependencies = GetDependenciesRecursive(bundle).ToArray();
            }

            foreach (var pair in m_bundlesByName)
                pair.Value.RefreshAvailability(true);

            // Caching.ClearCache takes an expiration in seconds: 1440 * 60 = 86400, so cached
            // bundles unused for a day are removed.
            Caching.ClearCache(1440 * 60);

            // A bundle found in its own transitive dependencies lies on a cycle. For A → B → A the
            // search logs "B A".
            DevelopmentBase.Do(() =>
            {
                foreach (var bundle in m_bundlesByName.Values)
                {
                    if (!bundle.Dependencies.Contains(bundle))
                        continue;

                    var result = FindDependencyPathToBundle(bundle, bundle, new HashSet<LazyBundle>());
                    if (result != null)
                        Development.LogError("AssetBundle has cycle: " + result);
                }
            });
        }

        protected override void OnFinalize()
        {
            base.OnFinalize();

            m_callbackReceivers = null;

            foreach (var pair in m_bundlesByName)
                pair.Value.ForceRelease();

            // Every bundle is force-released in the loop above before any is destroyed here.
            foreach (var pair in m_bundlesByName)
                Destroy(pair.Value);
        }

        private void OnApplicationFocus(bool hasFocus)
        {
            if (hasFocus)
            {
                var errorFlagsMask = BundleErrorFlags.OutOfSpace | BundleErrorFlags.NoConnection;
                m_errorFlags.Clear(errorFlagsMask);
            }
        }

        private void OnApplicationPause(bool pauseStatus)
        {
            // Regaining focus or resuming clears OutOfSpace and NoConnection, so they return only
            // if a later request fails again; pausing drops the bucket override.
            if (!pauseStatus)
            {
                var errorFlagsMask = BundleErrorFlags.OutOfSpace | BundleErrorFlags.NoConnection;
                m_errorFlags.Clear(errorFlagsMask);
            }
            
            if (pauseStatus)
            {
                BundleConfig.Instance.OnAppPause();
            }
        }
        
        private void LateUpdate()
        {
            // Unloads whatever is still held in BundleCache at the end of every frame.
            BundleCache.TryUnloadAll();
        }
        
        /// <summary>
        /// Null until the manifest step of OnInitialize, then true exactly when no manifest was
        /// obtained.
        /// </summary>
        public bool? UpdateNeeded;

        /// <summary>
        /// Returns the direct dependencies followed by their expansions. The HashSet is shared with
        /// the lazy Concat and fills only during enumeration, so the result must be materialized at
        /// once, as the ToArray in OnInitialize does. Each bundle is expanded once, but one reached
        /// from several parents is listed once per parent. For A → B → A, A yields [B, A], which
        /// the cycle check relies on.
        /// </summary>
        private IEnumerable<LazyBundle> GetDependenciesRecursive(LazyBundle bundle,
            HashSet<LazyBundle> alreadyIncluded = null)
        {
            if (alreadyIncluded == null)
                alreadyIncluded = new HashSet<LazyBundle>();

            if (alreadyIncluded.Contains(bundle))
                return Enumerable.Empty<LazyBundle>();

            alreadyIncluded.Add(bundle);
            return bundle.DirectDependencies.Concat(
                bundle.DirectDependencies.SelectMany(i => GetDependenciesRecursive(i, alreadyIncluded)));
        }

        private struct BundleInfo
        {
            public string Path;
            public string Name;
            public string NameWithVariant;
            public string Variant;
            public int VariantIndex;
        }

        /// <summary>
        /// The variant is the text after the last '.'. The name is the text before the last '_', or
        /// before that '.' when there is no '_'. With active [sd, hd], "level_01.hd" gives name
        /// "level", variant "hd", NameWithVariant "level.hd" and index 1. A path without '.' keeps
        /// index 0, ranking like the first active variant.
        /// </summary>
        private BundleInfo BuildBundleInfo(string path)
        {
            var variantSeparator = path.LastIndexOf('_');

            var variant = string.Empty;
            var variantIndex = 0;

            var extensionSeparator = path.LastIndexOf('.');
            if (extensionSeparator > 0)
            {
                variant = path.Substring(extensionSeparator + 1, path.Length - extensionSeparator - 1);
                variantIndex = Array.IndexOf(m_activeVariants, variant);

                if (variantSeparator < 0)
                    variantSeparator = extensionSeparator;
            }

            var bundleName = path;
            if (variantSeparator > 0)
                bundleName = path.Substring(0, variantSeparator);

            var bundleNameWithVariant = bundleName;
            if (!string.IsNullOrEmpty(variant))
                bundleNameWithVariant = bundleName + "." + variant;

            return new BundleInfo
            {
                Path = path,
                Name = bundleName,
                NameWithVariant = bundleNameWithVariant,
                Variant = variant,
                VariantIndex = variantIndex,
            };
        }

        /// <summary>
        /// Depth-first search for a chain of direct dependencies from one bundle to another, pruned
        /// by the transitive Dependencies list. It returns the space-separated names along the
        /// chain, ending with the target, or null; visited prevents looping around the cycle.
        /// </summary>
        private static string FindDependencyPathToBundle(LazyBundle from, LazyBundle to, HashSet<LazyBundle> visited)
        {
            if (visited.Contains(from))
                return null;

            visited.Add(from);

            if (!from.Dependencies.Contains(to))
                return null;

            if (from.DirectDependencies.Contains(to))
                return to.BundleName;

            foreach (var child in from.DirectDependencies)
            {
                var result = FindDependencyPathToBundle(child, to, visited);
                if (result != null)
                    return child.BundleName + " " + result;
            }

            return null;
        }

        private void RegisterCallbackReceivers()
        {
            // Gathered once from this GameObject's components; components added later are not
            // notified.
            m_callbackReceivers = GetComponents<Component>()
                .Select(c => c as IBundleManagerCallbacks)
                .Where(r => r != null)
                .ToArray();
        }

        /// <summary>
        /// The static guard adds the cheat entries once per process even if the manager is created
        /// again; each entry reads EarlyInstance when it is shown.
        /// </summary>
        private static void RegisterInfo()
        {
            if (s_infoRegistered)
                return;

            s_infoRegistered = true;
            Cheats.AddInfo("Update Needed", () => EarlyInstance.UpdateNeeded, "AMBundle");
            Cheats.AddInfo("Active Variants", () => EarlyInstance.m_activeVariants != null ? string.Join(", ", EarlyInstance.m_activeVariants) : string.Empty, "AMBundle");
            Cheats.AddInfo("Bundle Count", () => EarlyInstance.m_bundlesByName.Count, "AMBundle");
            Cheats.AddInfo("Bundle Scenes", () => EarlyInstance.m_bundlesByScene.Count, "AMBundle");
            Cheats.AddInfo("Errors", () => EarlyInstance.ErrorFlags, "AMBundle");
        }

        /// <summary>
        /// Does nothing before receivers are registered or after OnFinalize clears them;
        /// FailedRequest and DidRequest follow the same pattern.
        /// </summary>
        public void WillRequest(LazyBundle lazyBundle)
        {
            if (m_callbackReceivers == null)
                return;

            foreach (var receiver in m_callbackReceivers)
                receiver?.WillRequest(lazyBundle);
        }

        public void FailedRequest(LazyBundle lazyBundle)
        {
            if (m_callbackReceivers == null)
                return;

            foreach (var receiver in m_callbackReceivers)
                receiver?.FailedRequest(lazyBundle);
        }

        public void DidRequest(LazyBundle lazyBundle)
        {
            if (m_callbackReceivers == null)
                return;

            foreach (var receiver in m_callbackReceivers)
                receiver?.DidRequest(lazyBundle);
        }
    }
}
