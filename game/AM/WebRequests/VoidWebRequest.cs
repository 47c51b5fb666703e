/*
 * Sends a POST or PUT where only the outcome matters and reports it to the callback as true or
 * false. The string and byte overloads differ only in how the creator receives the body. No
 * download handler is attached to the request. A 4xx status or a final error gives false, and a
 * successful response gives true.
 */
using System;
using UnityEngine.Networking;

namespace AM.WebRequests
{
    public sealed class VoidWebRequest : WebRequest
    {
        private readonly Action<bool> m_callback;

        public static VoidWebRequest Post(string url, string body, string contentType, Action<bool> onResult, Func<WebRequestError, WebRequestErrorAction> onError = null)
        {
            return new VoidWebRequest(url, onResult, onError, new Creators.PostCreator(body, contentType));
        }

        public static VoidWebRequest Post(string url, byte[] body, string contentType, Action<bool> onResult, Func<WebRequestError, WebRequestErrorAction> onError = null)
        {
            return new VoidWebRequest(url, onResult, onError, new Creators.PostCreator(body, contentType));
        }

        public static VoidWebRequest Put(string url, string body, string contentType, Action<bool> onResult, Func<WebRequestError, WebRequestErrorAction> onError = null)
        {
            return new VoidWebRequest(url, onResult, onError, new Creators.PutCreator(body, contentType));
        }

        public static VoidWebRequest Put(string url, byte[] body, string contentType, Action<bool> onResult, Func<WebRequestError, WebRequestErrorAction> onError = null)
        {
            return new VoidWebRequest(url, onResult, onError, new Creators.PutCreator(body, contentType));
        }

        internal VoidWebRequest(string url, Action<bool> callback, Func<WebRequestError, WebRequestErrorAction> onError, IWebRequestCreator creator) : base(url, creator, onError)
        {
            m_callback = callback;
        }

        /// <summary>
        /// With no download handler, the response body is not kept, and OnComplete receives null.
        /// </summary>
        protected override DownloadHandler CreateDownloadHandler()
        {
            return null;
        }

        /// <summary>
        /// The handler argument is ignored; reaching this point already means no network or HTTP
        /// error occurred.
        /// </summary>
        protected override bool OnComplete(DownloadHandler downloadHandler)
        {
            m_callback(true);
            return true;
        }

        /// <summary>
        /// Reached both when a 4xx status ends the request and when retries give up.
        /// </summary>
        protected override void OnError()
        {
            m_callback(false);
        }
    }
}
