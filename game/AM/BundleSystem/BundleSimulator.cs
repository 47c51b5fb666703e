/*
 * Singleton component whose static hooks report that nothing is simulated: each Try method returns
 * false or null, and each Create method returns null. On initialization it can clear Unity's asset
 * bundle cache, and it then destroys its own GameObject.
 */
using System;
using UnityEngine;

namespace AM.BundleSystem {
    public class BundleSimulator : Singleton<BundleSimulator> {
        [Header("Mode")]
        [SerializeField]
        private bool m_useLocalBundles;

        [SerializeField]
        private bool m_clearCache;

        public static Func<string> LaunchHostFunction;

        // State accessors

        internal static bool TryLoad(LazyBundle.Handle handle) {
            return false;
        }

        internal static bool TryUnload(LazyBundle.Handle handle) {
            return false;
        }

        internal static bool TryRequest(LazyBundle bundle) {
            return false;
        }

        internal static bool TryRefreshAvailability(LazyBundle bundle) {
            return false;
        }

        internal static BundleManifestProxy TryCreateBundleManifest() {
            return null;
        }

        internal static string TryGetRemoteURL() {
            return null;
        }
        
        internal static BundleLoadAllRequest CreateBundleLoadAllRequest(string[] allAssets, Type type) {
            return null;
        }

        internal static BundleLoadRequest CreateBundleLoadRequest(string[] allAssets, string name, Type type) {
            return null;
        }

        internal static BundleLoadWithSubRequest CreateBundleLoadWithSubRequest(string[] allAssets, string name,
            Type type) {
            return null;
        }

        /// <summary>
        /// This runs after singleton setup. When m_clearCache is set, Caching.ClearCache empties
        /// Unity's cache of downloaded asset bundles first. Destroying the GameObject means the
        /// component lasts only through initialization.
        /// </summary>
        protected override void OnAfterInitialize() {
            base.OnAfterInitialize();
            if (m_clearCache) {
                Caching.ClearCache();
            }
            Destroy(gameObject);
        }

        [SerializeField]
        private bool m_overrideLoading = true;

        [Header("Timings")]
        [SerializeField, MinMaxSlider(0f, 10f)]
        private Vector2 m_bundleLoadDelay = new Vector2(0.2f, 1f);

        [SerializeField, MinMaxSlider(0f, 5f)]
        private Vector2 m_assetLoadDelay = new Vector2(0.05f, 0.2f);

        [SerializeField, MinMaxSlider(0f, 5f)]
        private Vector2 m_assetLoadAllDelay = new Vector2(0.1f, 1f);
    }
}
