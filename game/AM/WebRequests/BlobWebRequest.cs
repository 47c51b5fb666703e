/*
 * Fetches bytes with GET, or sends them with PUT, and passes the response body to a callback. The
 * callback gets null when the request fails for good. Both factories read the response through a
 * buffer handler created fresh for each attempt.
 */
using System;
using UnityEngine.Networking;

namespace AM.WebRequests
{
    public sealed class BlobWebRequest : WebRequest
    {
        private readonly Action<byte[]> m_callback;

        public static BlobWebRequest Create(string url, Action<byte[]> onResult, Func<WebRequestError, WebRequestErrorAction> onError = null)
        {
            return new BlobWebRequest(url, onResult, onError, new Creators.GetCreator());
        }

        public static BlobWebRequest Put(string url, byte[] data, Action<byte[]> onResult, Func<WebRequestError, WebRequestErrorAction> onError = null)
        {
            return new BlobWebRequest(url, onResult, onError, new Creators.PutCreator(data));
        }

        internal BlobWebRequest(string url, Action<byte[]> callback, Func<WebRequestError, WebRequestErrorAction> onError, IWebRequestCreator creator) : base(url, creator, onError)
        {
            m_callback = callback;
        }

        protected override DownloadHandler CreateDownloadHandler()
        {
            return new DownloadHandlerBuffer();
        }

        /// <summary>
        /// Always reports success, so the base class never retries because of the content of a
        /// response, even an empty one.
        /// </summary>
        protected override bool OnComplete(DownloadHandler downloadHandler)
        {
            m_callback(downloadHandler.data);
            return true;
        }

        /// <summary>
        /// Null tells the callback the request failed, as opposed to an empty byte array.
        /// </summary>
        protected override void OnError()
        {
            m_callback(null);
        }
    }
}
