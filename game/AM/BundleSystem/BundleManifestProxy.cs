/*
 * Defines the read-only view of bundle metadata that the rest of the bundle system queries, plus a
 * dictionary-backed implementation. The downloader builds the default proxy from its merged
 * manifest dictionary and its set of built-in names, and every lookup then reads straight from one
 * of those two collections. The proxy keeps no other state.
 */
using System.Collections.Generic;
using UnityEngine;

namespace AM.BundleSystem
{
    internal abstract class BundleManifestProxy
    {
        public abstract IEnumerable<string> GetAllAssetBundles();

        public abstract long GetAssetBundleSize(string assetBundleName);
        public abstract uint GetAssetBundleCRC(string assetBundleName);
        public abstract Hash128 GetAssetBundleHash(string assetBundleName);

        public abstract bool GetAssetBundleBuiltIn(string assetBundleName);

        public abstract string[] GetDirectDependencies(string assetBundleName);
        public abstract string[] GetScenes(string assetBundleName);
    }

    /// <summary>
    /// Size, CRC, hash, dependency and scene lookups throw KeyNotFoundException for unknown names.
    /// The built-in check just returns false.
    /// </summary>
    internal sealed class BundleManifestDefaultProxy : BundleManifestProxy
    {
        public BundleManifestDefaultProxy(IDictionary<string, BundleVersionManifest.BundleManifest> manifest,
            HashSet<string> builtIns)
        {
            // Both collections are stored by reference, not copied, so later changes to either are
            // visible through this proxy.
            m_manifest = manifest;
            m_builtIns = builtIns;
        }

        public override IEnumerable<string> GetAllAssetBundles()
        {
            // Returns the dictionary's live key collection, so changing the dictionary while
            // enumerating it can throw.
            return m_manifest.Keys;
        }

        public override long GetAssetBundleSize(string assetBundleName)
        {
            return m_manifest[assetBundleName].Size;
        }

        public override uint GetAssetBundleCRC(string assetBundleName)
        {
            return m_manifest[assetBundleName].CRC;
        }

        public override Hash128 GetAssetBundleHash(string assetBundleName)
        {
            return m_manifest[assetBundleName].Hash;
        }

        public override bool GetAssetBundleBuiltIn(string assetBundleName)
        {
            return m_builtIns.Contains(assetBundleName);
        }

        public override string[] GetDirectDependencies(string assetBundleName)
        {
            // Returns the stored array itself, so a caller that writes into it changes the answer
            // for every later query of that bundle.
            return m_manifest[assetBundleName].Dependencies;
        }

        public override string[] GetScenes(string assetBundleName)
        {
            // Like dependencies, this is the shared array; manifests built through AddBundle hold
            // an empty array here rather than null.
            return m_manifest[assetBundleName].Scenes;
        }

        private readonly IDictionary<string, BundleVersionManifest.BundleManifest> m_manifest;
        private readonly HashSet<string> m_builtIns;
    }
}
