/*
 * Defines how the bundle system reads assets from a loaded bundle, plus a default implementation
 * backed by a Unity AssetBundle. The generic overloads in the base class forward to the
 * Type-taking abstract overloads with typeof(T), so an implementation only supplies the
 * non-generic forms. The default proxy starts the matching Unity async load, wraps the resulting
 * operation in this system's request type for load-all, single-asset or with-sub-assets, and logs
 * each call on the BundleTrace development channel.
 */
using System;
using UnityEngine;

namespace AM.BundleSystem {
    /// <summary>
    /// Wraps an asset bundle so that load calls return this system's own request types.
    /// </summary>
    internal abstract class BundleProxy {
        /// <summary>
        /// Inside this class and its subclasses, Development.Log resolves to this nested channel
        /// rather than to any outer type of the same name.
        /// </summary>
        [DevelopmentChannel("BundleTrace", Color = "yellow")]
        internal class Development : DevelopmentBase<Development> { }

        public abstract void Unload();

        public abstract bool Contains(string name);
        public abstract string[] GetAllAssetNames();
        public abstract string[] GetAllScenePaths();

        public abstract BundleLoadAllRequest LoadAllAssetsAsync();
        public abstract BundleLoadAllRequest LoadAllAssetsAsync(Type type);

        /// <summary>
        /// The constraint limits T to Unity objects at compile time, and the actual work is done by
        /// the Type overload.
        /// </summary>
        public BundleLoadAllRequest LoadAllAssetsAsync<T>() where T : UnityEngine.Object {
            return LoadAllAssetsAsync(typeof(T));
        }

        public abstract BundleLoadRequest LoadAssetAsync(string name);
        public abstract BundleLoadRequest LoadAssetAsync(string name, Type type);

        public BundleLoadRequest LoadAssetAsync<T>(string name) where T : UnityEngine.Object {
            return LoadAssetAsync(name, typeof(T));
        }

        public abstract BundleLoadWithSubRequest LoadAssetWithSubAssetsAsync(string name);
        public abstract BundleLoadWithSubRequest LoadAssetWithSubAssetsAsync(string name, Type type);

        public BundleLoadWithSubRequest LoadAssetWithSubAssetsAsync<T>(string name) where T : UnityEngine.Object {
            return LoadAssetWithSubAssetsAsync(name, typeof(T));
        }
    }

    /// <summary>
    /// Holds exactly one AssetBundle, and the field becomes null after Unload.
    /// </summary>
    internal sealed class BundleDefaultProxy : BundleProxy {
        // Public API

        public BundleDefaultProxy(AssetBundle bundle) {
            // There is no null check here, so a null bundle behaves like a proxy that has already
            // been unloaded.
            m_assetBundle = bundle;
        }

        /// <summary>
        /// Unload(true) also destroys objects already loaded from the bundle. Calling it a second
        /// time does nothing.
        /// </summary>
        public override void Unload() {
            // Unity's overloaded comparison also treats a bundle destroyed elsewhere as null, so
            // such a bundle is skipped rather than unloaded twice.
            if (m_assetBundle != null) {
                Development.Log($"[BundleProxy.Unload] Unloading bundle {m_assetBundle.name}");
                m_assetBundle.Unload(true);
                m_assetBundle = null;
            }
        }

        /// <summary>
        /// Every member except Unload throws once the proxy has been unloaded, because the bundle
        /// reference is then null.
        /// </summary>
        public override bool Contains(string name) {
            return m_assetBundle.Contains(name);
        }

        public override string[] GetAllAssetNames() {
            return m_assetBundle.GetAllAssetNames();
        }

        public override string[] GetAllScenePaths() {
            return m_assetBundle.GetAllScenePaths();
        }

        public override BundleLoadAllRequest LoadAllAssetsAsync() {
            Development.Log($"[BundleProxy.LoadAllAssetsAsync] Loading all assets async from bundle {m_assetBundle.name}");
            // Unity begins the load when this is called, and the wrapper is built around the
            // operation that is already running.
            return new BundleLoadAllDefaultRequest(m_assetBundle.LoadAllAssetsAsync());
        }

        public override BundleLoadAllRequest LoadAllAssetsAsync(Type type) {
            Development.Log($"[BundleProxy.LoadAllAssetsAsync] Loading all assets async from bundle {m_assetBundle.name} type: {type}");
            // Passing a type restricts the results to assets of that type.
            return new BundleLoadAllDefaultRequest(m_assetBundle.LoadAllAssetsAsync(type));
        }

        public override BundleLoadRequest LoadAssetAsync(string name) {
            Development.Log($"[BundleProxy.LoadAssetAsync] Loading async asset: {name} from bundle {m_assetBundle.name}");
            // If no asset in the bundle matches the name, Unity's operation finishes with a null
            // asset rather than throwing.
            return new BundleLoadDefaultRequest(m_assetBundle.LoadAssetAsync(name));
        }

        public override BundleLoadRequest LoadAssetAsync(string name, Type type) {
            Debug.LogError("断点 LoadAssetAsync + " + name);
            Development.Log($"[BundleProxy.LoadAssetAsync] Loading async asset: {name} from bundle {m_assetBundle.name} type: {type}");
            return new BundleLoadDefaultRequest(m_assetBundle.LoadAssetAsync(name, type));
        }

        public override BundleLoadWithSubRequest LoadAssetWithSubAssetsAsync(string name) {
            Development.Log($"[BundleProxy.LoadAssetWithSubAssetsAsync] Loading async asset: {name} with syb assets from bundle {m_assetBundle.name}");
            // Loads the named asset together with its sub-assets in a single operation, for
            // example the sprites stored inside one texture.
            return new BundleLoadWithSubDefaultRequest(m_assetBundle.LoadAssetWithSubAssetsAsync(name));
        }

        public override BundleLoadWithSubRequest LoadAssetWithSubAssetsAsync(string name, Type type) {
            Development.Log($"[BundleProxy.LoadAssetWithSubAssetsAsync] Loading async asset: {name} with syb assets from bundle {m_assetBundle.name} type: {type}");
            return new BundleLoadWithSubDefaultRequest(m_assetBundle.LoadAssetWithSubAssetsAsync(name, type));
        }

        // Internal state
        private AssetBundle m_assetBundle;
    }
}
