/*
 * Downloads an asset bundle, either through Unity's cache keyed by name and hash or uncached, and
 * hands the loaded bundle to a callback. Both factories use a GET creator and differ only in
 * whether cache info is kept. The base WebRequest calls CreateDownloadHandler for each attempt,
 * OnComplete on success, and OnError when it gives up or gets a not-found. The callback then
 * receives null.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace AM.WebRequests
{
    public sealed class AssetBundleWebRequest : WebRequest
    {
        /// <summary>
        /// Null selects the uncached handler in CreateDownloadHandler.
        /// </summary>
        private readonly CachedAssetBundle? m_cachedAssetBundle;
        /// <summary>
        /// Passed to both handler constructors, cached or not.
        /// </summary>
        private readonly uint m_crc;
        private readonly Action<AssetBundle> m_callback;

        public static AssetBundleWebRequest Create(string url, CachedAssetBundle cachedAssetBundle, uint crc, Action<AssetBundle> callback, Func<WebRequestError, WebRequestErrorAction> onError = null)
        {
            return new AssetBundleWebRequest(url, cachedAssetBundle, crc, callback, onError, new Creators.GetCreator());
        }

        public static AssetBundleWebRequest CreateNotCached(string url, uint crc, Action<AssetBundle> callback, Func<WebRequestError, WebRequestErrorAction> onError = null)
        {
            return new AssetBundleWebRequest(url, null, crc, callback, onError, new Creators.GetCreator());
        }

        internal AssetBundleWebRequest(string url, CachedAssetBundle? cachedAssetBundle, uint crc, Action<AssetBundle> callback, Func<WebRequestError, WebRequestErrorAction> onError, IWebRequestCreator creator) : base(url, creator, onError)
        {
            m_cachedAssetBundle = cachedAssetBundle;
            m_crc = crc;
            m_callback = callback;
        }

        protected override DownloadHandler CreateDownloadHandler()
        {
            if (m_cachedAssetBundle.HasValue)
            {
                return new DownloadHandlerAssetBundle(Url, m_cachedAssetBundle.Value.name, m_cachedAssetBundle.Value.hash, m_crc);
            }

            return new DownloadHandlerAssetBundle(Url, m_crc);
        }

        /// <summary>
        /// Returning false makes the base class report an internal error and run its retry
        /// handling. An exception is also mapped to false, including one thrown by the callback, so
        /// the callback can run again on a later attempt.
        /// </summary>
        protected override bool OnComplete(DownloadHandler downloadHandler)
        {
            try
            {
                var downloadHandlerAssetBundle = downloadHandler as DownloadHandlerAssetBundle;
                // Any other handler type counts as a failed result.
                if (downloadHandlerAssetBundle == null)
                {
                    return false;
                }

                var assetBundle = downloadHandlerAssetBundle.assetBundle;
                if (assetBundle == null)
                {
                    return false;
                }

                m_callback(assetBundle);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Called once the base class stops retrying or finds the resource missing; the callback
        /// gets null instead of a bundle.
        /// </summary>
        protected override void OnError()
        {
            m_callback(null);
        }
    }
}
