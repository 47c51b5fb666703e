/*
 * Issues GET or POST requests and hands the response body to a callback as text, or null when the
 * request fails for good. Post sends the string body with the given content type through
 * PostCreator.
 */
using System;
using UnityEngine.Networking;

namespace AM.WebRequests
{
    public sealed class TextWebRequest : WebRequest
    {
        private readonly Action<string> m_callback;

        public static TextWebRequest Create(string url, Action<string> onResult, Func<WebRequestError, WebRequestErrorAction> onError = null)
        {
            return new TextWebRequest(url, onResult, onError, new Creators.GetCreator());
        }

        public static TextWebRequest Post(string url, string body, string contentType, Action<string> onResult, Func<WebRequestError, WebRequestErrorAction> onError = null)
        {
            return new TextWebRequest(url, onResult, onError, new Creators.PostCreator(body, contentType));
        }

        internal TextWebRequest(string url, Action<string> callback, Func<WebRequestError, WebRequestErrorAction> onError, IWebRequestCreator creator) : base(url, creator, onError)
        {
            m_callback = callback;
        }

        protected override DownloadHandler CreateDownloadHandler()
        {
            return new DownloadHandlerBuffer();
        }

        /// <summary>
        /// Always reports success, so the base class never retries because of what the body
        /// contains.
        /// </summary>
        protected override bool OnComplete(DownloadHandler downloadHandler)
        {
            m_callback(downloadHandler.text);
            return true;
        }

        /// <summary>
        /// Null marks a failure, distinct from an empty body.
        /// </summary>
        protected override void OnError()
        {
            m_callback(null);
        }
    }
}
