/*
 * Creates web requests for blobs, text and asset bundles. Each URL is built from the request kind,
 * and the caller's callback is wrapped with shared error-flag handling. The kind selects a success
 * wrapper that clears flags and an error handler that sets flags and decides whether the request
 * repeats or stops. BundleManager assigns its own flags holder to ErrorFlags, so flags changed
 * here are what the manager reports. Every request passes through CreateRequest and so gets the
 * same timeout settings.
 */
using System;
using AM.WebRequests;
using UnityEngine;
using Profiler = UnityEngine.Profiling.Profiler;

namespace AM.BundleSystem
{
    /// <summary>
    /// HTTP requests manager for asset bundles.
    /// </summary>
    internal class BundleDownloader : MonoBehaviour
    {
        /// <summary>
        /// Applied by CreateRequest to every request this class creates.
        /// </summary>
        private const int RequestTimeout = 0;
        private const int RequestDataTimeout = 10;

        public string RemoteURL { get; set; }
        public bool RequireInternetConnection { get; set; }
        /// <summary>
        /// Must be assigned before any request finishes, since every success and error handler
        /// writes to it.
        /// </summary>
        public FlagsHolder<BundleErrorFlags> ErrorFlags { get; set; }

        /// <summary>
        /// Optional kinds may give up on connection or server errors, and built-in kinds read from
        /// the app's bundled files instead of RemoteURL.
        /// </summary>
        public enum RequestType : int
        {
            Remote = 0,
            RemoteOptional,
            BuiltIn,
            BuiltInOptional,
        }

        public BlobWebRequest RequestBlob(string path, RequestType type, Action<byte[]> onResult)
        {
            var url = BuildURL(type, path);
            Debug.LogError("地址 url == " + url);
            return CreateRequest(BlobWebRequest.Create(url, SelectOnSuccess(type, onResult), SelectOnError(type)));
        }

        public TextWebRequest RequestText(string path, RequestType type, Action<string> onResult)
        {
            return CreateRequest(TextWebRequest.Create(BuildURL(type, path), SelectOnSuccess(type, onResult), SelectOnError(type)));
        }

        /// <summary>
        /// With a CachedAssetBundle the cached form of AssetBundleWebRequest is used, otherwise
        /// CreateNotCached; the CRC is passed either way.
        /// </summary>
        public AssetBundleWebRequest RequestAssetBundle(string path, CachedAssetBundle? cachedAssetBundle, uint crc, RequestType type, Action<AssetBundle> onResult)
        {
            var url = BuildURL(type, path);

            if (cachedAssetBundle.HasValue)
            {
                return CreateRequest(AssetBundleWebRequest.Create(
                    url,
                    cachedAssetBundle.Value,
                    crc,
                    SelectOnSuccess(type, onResult),
                    SelectOnError(type)));
            }

            return CreateRequest(AssetBundleWebRequest.CreateNotCached(
                url,
                crc,
                SelectOnSuccess(type, onResult),
                SelectOnError(type)));
        }

        /// <summary>
        /// Remote kinds share one success wrapper and built-in kinds another; an undefined enum
        /// value throws.
        /// </summary>
        private Action<T> SelectOnSuccess<T>(RequestType type, Action<T> onSucess)
        {
            switch (type)
            {
                case RequestType.Remote:
                case RequestType.RemoteOptional:
                    return OnSuccess(onSucess);

                case RequestType.BuiltIn:
                case RequestType.BuiltInOptional:
                    return OnSuccessBuiltIn(onSucess);

                default:
                    throw new ArgumentOutOfRangeException("type", type, null);
            }
        }

        private Action<T> OnSuccess<T>(Action<T> onSucess)
        {
            return result =>
            {
                // A successful remote response clears all three flags that a remote failure can
                // set.
                ErrorFlags.Clear(BundleErrorFlags.NoConnection);
                ErrorFlags.Clear(BundleErrorFlags.ServerError);
                ErrorFlags.Clear(BundleErrorFlags.Unspecified);

                onSucess(result);
            };
        }

        private Action<T> OnSuccessBuiltIn<T>(Action<T> onSucess)
        {
            return result =>
            {
                // Built-in reads clear only NoConnection, leaving ServerError and Unspecified from
                // remote requests in place.
                ErrorFlags.Clear(BundleErrorFlags.NoConnection);
                onSucess(result);
            };
        }

        private Func<WebRequestError, WebRequestErrorAction> SelectOnError(RequestType type)
        {
            switch (type)
            {
                case RequestType.Remote:
                    return OnError;

                case RequestType.RemoteOptional:
                    return OnErrorOptional;

                case RequestType.BuiltIn:
                    return OnErrorBuiltIn;

                case RequestType.BuiltInOptional:
                    return OnErrorBuiltInOptional;

                default:
                    throw new ArgumentOutOfRangeException("type", type, null);
            }
        }

        /// <summary>
        /// Required remote requests always repeat; only the flag that is set depends on the error.
        /// </summary>
        private WebRequestErrorAction OnError(WebRequestError error)
        {
            switch (error)
            {
                case WebRequestError.HostNotFound:
                    ErrorFlags.Set(BundleErrorFlags.NoConnection);
                    return WebRequestErrorAction.Repeat;

                case WebRequestError.ServerError:
                    ErrorFlags.Set(BundleErrorFlags.ServerError);
                    return WebRequestErrorAction.Repeat;

                default:
                    ErrorFlags.Set(BundleErrorFlags.Unspecified);
                    return WebRequestErrorAction.Repeat;
            }
        }

        /// <summary>
        /// Unlike OnError, connection and server failures stop the request when
        /// RequireInternetConnection is false, so an optional remote file can be skipped offline;
        /// other errors still repeat.
        /// </summary>
        private WebRequestErrorAction OnErrorOptional(WebRequestError error)
        {
            switch (error)
            {
                case WebRequestError.HostNotFound:
                    ErrorFlags.Set(BundleErrorFlags.NoConnection);
                    return RequireInternetConnection ? WebRequestErrorAction.Repeat : WebRequestErrorAction.Stop;

                case WebRequestError.ServerError:
                    ErrorFlags.Set(BundleErrorFlags.ServerError);
                    return RequireInternetConnection ? WebRequestErrorAction.Repeat : WebRequestErrorAction.Stop;

                default:
                    ErrorFlags.Set(BundleErrorFlags.Unspecified);
                    return WebRequestErrorAction.Repeat;
            }
        }
        

        /// <summary>
        /// Any error reading a required built-in file marks Unspecified and repeats, whatever the
        /// error.
        /// </summary>
        private WebRequestErrorAction OnErrorBuiltIn(WebRequestError error)
        {
            ErrorFlags.Set(BundleErrorFlags.Unspecified);
            return WebRequestErrorAction.Repeat;
        }

        private WebRequestErrorAction OnErrorBuiltInOptional(WebRequestError error)
        {
            // Repeats without touching the flags.
            return WebRequestErrorAction.Repeat;
        }

        private static T CreateRequest<T>(T request)
            where T : WebRequest
        {
            request.Timeout = RequestTimeout;
            request.DataTimeout = RequestDataTimeout;
            return request;
        }

        /// <summary>
        /// Built-in kinds read the path with the built-in extension from the built-in bundles
        /// folder; remote kinds append it to RemoteURL with no extension.
        /// </summary>
        private string BuildURL(RequestType type, string path)
        {
            var resource = type == RequestType.BuiltIn || type == RequestType.BuiltInOptional;
            // For example, BuiltIn path "ui" gives streamingAssetsPath + "/Bundles/ui.resource",
            // while Remote path "ui" gives RemoteURL + "ui".
            var baseUrl = resource ? BundleManager.BuiltInBundlesPath + "/" : RemoteURL;
            var extension = resource ? BundleManager.BuiltInExtension : string.Empty;
            return baseUrl + path + extension;
        }
    }
}
