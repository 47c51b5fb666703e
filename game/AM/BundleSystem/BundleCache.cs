/*
 * Holds loaded asset bundles by bundle name until Pop takes one back. BundleManager calls
 * TryUnloadAll from LateUpdate, so a bundle pushed and not popped within the frame is unloaded
 * together with its loaded objects.
 */
using System.Collections.Generic;
using UnityEngine;

namespace AM.BundleSystem
{
    internal static class BundleCache
    {
        private static readonly Dictionary<string, AssetBundle> s_cache = new Dictionary<string, AssetBundle>();

        public static void Push(AssetBundle bundle)
        {
            // Dictionary.Add throws if a bundle with the same name is already held.
            s_cache.Add(bundle.name, bundle);
        }

        public static AssetBundle Pop(string name)
        {
            if (s_cache.TryGetValue(name, out var value))
            {
                s_cache.Remove(name);
                return value;
            }

            return null;
        }

        public static void TryUnloadAll()
        {
            if (s_cache.Count == 0)
                return;

            foreach (var pair in s_cache)
            {
                BundleProxy.Development.Log("[BundleCache.TryUnloadAll] Unloading bundle: " + pair.Key);
                pair.Value.Unload(true);
            }

            s_cache.Clear();
        }
    }
}
