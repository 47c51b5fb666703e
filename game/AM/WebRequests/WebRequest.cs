/*
 * Base class for HTTP and file requests scheduled by the shared WebRequestController. Each
 * instance registers with the controller in its constructor and takes a creation order. When a
 * slot is free the controller calls BeginAttempt, which builds a fresh UnityWebRequest from the
 * creator and the subclass's download handler. OnCompleted sorts the outcome into success,
 * not-found or error, and HandleError picks a delayed retry, an immediate retry or a final error.
 * Every status change notifies the controller, which drops finished requests. As an IEnumerator
 * the request keeps a coroutine waiting until it is finished.
 */
using System;
using System.Collections;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Networking;

namespace AM.WebRequests
{
    public abstract class WebRequest : IEnumerator, IDisposable, IComparable<WebRequest>
    {
        private readonly IWebRequestCreator m_creator;
        private readonly WebRequestController m_controller;
        private readonly Func<WebRequestError, WebRequestErrorAction> m_onError;
        /// <summary>
        /// Creation sequence number from the controller; CompareTo uses it to break priority ties,
        /// so earlier requests sort first.
        /// </summary>
        private readonly int m_order;

        private WebRequestStatus m_status;
        private WebRequestError m_error;
        private int m_priority;

        /// <summary>
        /// Incremented by each BeginAttempt and reset only by RetryImmediate; it feeds both the
        /// Retries cap and CalculateRetryDelay.
        /// </summary>
        private int m_attempt;
        private float m_retryDelay;
        private const string ProtocolPattern = "://";
        private const string FileProtocol = "file://";
        private const string FileProtocolNotAbsolute = "file:///";
        /// <summary>
        /// IsStreamingAssetsUrl counts a path match only if it starts before this index.
        /// </summary>
        private const int ProtocolSkipIndex = 6;
        private const float RetryDelayMin = .1f;
        // ReSharper disable once InconsistentNaming
        private const float RetryDelayMax = .1f * 64;
        private const float RetryDelayBase = .1f;
        /// <summary>
        /// Unscaled time at which upload or download byte counts last changed; CheckIsDead measures
        /// DataTimeout from it.
        /// </summary>
        private float m_lastBytesChangeTime;
        private ulong m_lastUploadedBytes;
        private ulong m_lastDownloadedBytes;

        /// <summary>
        /// Both are null between attempts and after InternalReset.
        /// </summary>
        private UnityWebRequest m_currentRequest;
        private UnityWebRequestAsyncOperation m_currentOperation;

        [CanBeNull]
        public string Url { get; }
        public bool StreamingAssetsRequest { get; }
        [CanBeNull]
        public Action<string> TraceLog { get; set; }
        public float Progress
        {
            get
            {
                switch (Status)
                {
                    case WebRequestStatus.Running:
                        // m_currentOperation is set by BeginAttempt before Status becomes Running,
                        // so it is present here. Completing and every non-final status report 0.
                        return m_currentOperation.progress;
                    case WebRequestStatus.Completed:
                        return 1f;
                    default:
                        return 0f;
                }
            }
        }

        public int Priority
        {
            get
            {
                return m_priority;
            }
            // Also updates the live operation and asks the controller to re-sort. CompareTo puts
            // lower values first, and the controller starts waiting requests in list order.
            set
            {
                if (m_priority == value)
                {
                    return;
                }

                m_priority = value;
                if (m_currentOperation != null)
                {
                    m_currentOperation.priority = value;
                }

                m_controller.NotifyPriority(this);
            }
        }

        /// <summary>
        /// Assigned to UnityWebRequest.timeout on each attempt.
        /// </summary>
        public int Timeout { get; set; }
        /// <summary>
        /// Zero or less means no cap. With Retries = 2, HandleError retries after attempts 1 and 2,
        /// and the third failure becomes a final error because m_attempt 3 &gt; 2.
        /// </summary>
        public int Retries { get; set; }
        /// <summary>
        /// Seconds without any byte movement before CheckIsDead treats a running request as a
        /// network error; zero or less disables the check.
        /// </summary>
        public int DataTimeout { get; set; }

        public WebRequestStatus Status
        {
            get { return m_status; }
            // Any status other than Error clears the stored error. Every change notifies the
            // controller, which removes and resets a request whose new status is final.
            private set
            {
                if (m_status == value)
                {
                    return;
                }

                TraceLog?.Invoke($"Status_{value}");
                m_status = value;
                if (m_status != WebRequestStatus.Error)
                {
                    m_error = WebRequestError.None;
                }

                m_controller.NotifyStatus(this);
            }
        }

        public WebRequestError Error
        {
            get { return m_error; }
            // Setting an error always moves Status to Error; the error is stored first, so the
            // Status setter keeps it.
            private set
            {
                if (m_error == value)
                {
                    return;
                }

                TraceLog?.Invoke($"Error_{value}");
                m_error = value;
                Status = WebRequestStatus.Error;
            }
        }

        protected abstract DownloadHandler CreateDownloadHandler();

        protected abstract bool OnComplete(DownloadHandler downloadHandler);

        protected abstract void OnError();

        protected WebRequest([CanBeNull] string url, [NotNull] IWebRequestCreator creator, [CanBeNull] Func<WebRequestError, WebRequestErrorAction> onError = null)
        {
            // FixUrl throws on null before NotifyCreated below, so a request built with a null url
            // is never registered.
            Url = FixUrl(url);
            // Checked on the raw url, before FixUrl adds a protocol.
            StreamingAssetsRequest = IsStreamingAssetsUrl(url);

            m_creator = creator;
            m_onError = onError;

            // Registering here is enough for the controller to start the request on a later
            // LateUpdate; no separate start call exists.
            m_controller = Singleton<WebRequestController>.Instance;
            m_controller.NotifyCreated(this);
            m_order = m_controller.GetCurrentOrder();
        }

        /// <summary>
        /// Aborted is a final status, so the controller drops the request; no result or error
        /// callback runs.
        /// </summary>
        public void Dispose()
        {
            InternalReset();
            Status = WebRequestStatus.Aborted;
        }

        private void OnCompleted(AsyncOperation operation)
        {
            // Ignores completion from an operation that has since been replaced by a newer attempt
            // or cleared by a reset.
            if (m_currentOperation != operation)
            {
                return;
            }

            if (m_currentRequest.isNetworkError)
            {
                TraceLog?.Invoke("RawError_Network");

                // For a streaming-assets url a network error is treated as NotFound, with no retry
                // and no onError call.
                if (StreamingAssetsRequest)
                {
                    TraceLog?.Invoke("RawError_Network_NotFound");
                    Status = WebRequestStatus.NotFound;
                    OnError();
                    return;
                }

                TraceLog?.Invoke("RawError_Network_Failed");
                HandleError(WebRequestError.NetworkError);
                return;
            }
            if (m_currentRequest.isHttpError)
            {
                TraceLog?.Invoke($"RawError_Http_{m_currentRequest.responseCode}");

                // Any 4xx status ends the request at once as NotFound; other HTTP errors go
                // through HandleError and may be retried.
                if (m_currentRequest.responseCode >= 400 && m_currentRequest.responseCode < 500)
                {
                    Status = WebRequestStatus.NotFound;
                    OnError();
                    return;
                }

                HandleError(WebRequestError.HttpError);
                return;
            }

            // Completing keeps the controller from starting this request again while the subclass
            // handles the result.
            Status = WebRequestStatus.Completing;

            if (!OnComplete(m_currentRequest.downloadHandler))
            {
                // A subclass that rejects the result is retried like a network failure.
                HandleError(WebRequestError.InternalError);
                return;
            }

            InternalReset();
            Status = WebRequestStatus.Completed;
        }

        private void HandleError(WebRequestError error)
        {
            TraceLog?.Invoke("HandlingError");
            // Retry is the default. onError is asked only while under the Retries cap, and once
            // the cap is passed the result is Error without asking it.
            var errorAction = WebRequestErrorAction.Retry;
            if (Retries > 0 && m_attempt > Retries)
            {
                errorAction = WebRequestErrorAction.Error;
            }
            else if (m_onError != null)
            {
                errorAction = m_onError(error);
            }

            TraceLog?.Invoke($"ErrorHandled_{errorAction}");
            switch (errorAction)
            {
                case WebRequestErrorAction.Retry:
                    // The delay grows with the attempt count; see CalculateRetryDelay. Delayed
                    // requests wait for MoveFromDelayed.
                    m_retryDelay = CalculateRetryDelay(m_attempt);
                    Status = WebRequestStatus.Delayed;
                    break;
                case WebRequestErrorAction.RetryImmediate:
                    // Restarting the count also restarts the Retries cap. Pending lets the
                    // controller begin the request on its next pass without a delay.
                    m_attempt = 0;
                    Status = WebRequestStatus.Pending;
                    break;
                case WebRequestErrorAction.Error:
                    Error = error;
                    OnError();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Gives 0.1 * 2^n seconds clamped to 0.1..6.4. After the first attempt n is 1, giving 0.2
        /// s, then 0.4, 0.8, 1.6 and 3.2. From n = 6 on, the delay stays at 6.4 s.
        /// </summary>
        public static float CalculateRetryDelay(int retryNumber)
        {
            return Mathf.Clamp(RetryDelayBase * Mathf.Pow(2, retryNumber), RetryDelayMin, RetryDelayMax);
        }

        [Pure, AssertionMethod, ContractAnnotation("url:null => halt")]
        private static string FixUrl([CanBeNull] string url)
        {
            // A null url throws here, matching the halt contract, so the constructor halts on it too.
            if (!url.Contains(ProtocolPattern))
            {
                if (url.Length > 0 && url[0] == '/')
                {
                    url = FileProtocol + url;
                }
                else
                {
                    url = FileProtocolNotAbsolute + url;
                }
            }

            return url;
        }

        [Pure]
        private static bool IsStreamingAssetsUrl([CanBeNull] string url)
        {
            var index = url.IndexOf(Application.streamingAssetsPath, StringComparison.Ordinal);
            // Only a match starting before ProtocolSkipIndex counts, so the streaming-assets path
            // must sit at the very start of the url.
            return index >= 0 && index < ProtocolSkipIndex;
        }

        /// <summary>
        /// The controller passes unscaled frame time. With a 0.4 s delay at about 0.016 s per
        /// frame, the request becomes Pending after about 25 frames. It can then start in that same
        /// LateUpdate, since HandleDelayed runs before HandleRequests.
        /// </summary>
        internal void MoveFromDelayed(float deltaTime)
        {
            if (Status != WebRequestStatus.Delayed)
            {
                return;
            }

            m_retryDelay -= deltaTime;
            if (m_retryDelay < 0)
            {
                m_retryDelay = 0;
                Status = WebRequestStatus.Pending;
            }
        }

        internal void BeginAttempt()
        {
            TraceLog?.Invoke($"BeginAttempt_{m_attempt}");

            // Any previous request is aborted and disposed first, so each attempt runs on a
            // brand-new UnityWebRequest.
            InternalReset();
            m_attempt++;
            m_lastBytesChangeTime = Time.unscaledTime;
            m_lastUploadedBytes = 0;
            m_lastDownloadedBytes = 0;
            m_currentRequest = m_creator.Create(Url);
            m_currentRequest.downloadHandler = CreateDownloadHandler();
            m_currentRequest.timeout = Timeout;
            m_currentOperation = m_currentRequest.SendWebRequest();
            m_currentOperation.priority = m_priority;
            Status = WebRequestStatus.Running;
            m_currentOperation.completed += OnCompleted;
        }

        /// <summary>
        /// Unsubscribes only from an unfinished operation, since a finished one won't raise
        /// completed again. The fields are nulled afterwards, so a second call does nothing beyond
        /// the trace.
        /// </summary>
        internal void InternalReset()
        {
            TraceLog?.Invoke("InternalReset");
            if (m_currentRequest != null)
            {
                if (!m_currentRequest.isDone)
                {
                    m_currentRequest.Abort();
                }

                m_currentRequest.Dispose();
            }
            if (m_currentOperation != null && !m_currentOperation.isDone)
            {
                m_currentOperation.completed -= OnCompleted;
            }

            m_currentRequest = null;
            m_currentOperation = null;
        }

        /// <summary>
        /// Byte counts are tracked even when DataTimeout is off. With DataTimeout 10 and the last
        /// change at t = 100, a check at t = 110.1 with unchanged counts resets the request and
        /// handles a NetworkError.
        /// </summary>
        internal void CheckIsDead()
        {
            if (m_currentRequest == null)
            {
                return;
            }

            if (m_currentRequest.uploadedBytes != m_lastUploadedBytes || m_currentRequest.downloadedBytes != m_lastDownloadedBytes)
            {
                m_lastBytesChangeTime = Time.unscaledTime;
                m_lastUploadedBytes = m_currentRequest.uploadedBytes;
                m_lastDownloadedBytes = m_currentRequest.downloadedBytes;
            }

            if (DataTimeout <= 0)
            {
                return;
            }

            if (Time.unscaledTime > m_lastBytesChangeTime + DataTimeout)
            {
                TraceLog?.Invoke("IsDead");

                InternalReset();
                HandleError(WebRequestError.NetworkError);
            }
        }

        /// <summary>
        /// A null Current makes a waiting coroutine resume every frame.
        /// </summary>
        object IEnumerator.Current => null;

        bool IEnumerator.MoveNext()
        {
            // Completing is not final, so a coroutine keeps waiting through the subclass's result
            // handling.
            return !Status.IsCompleted();
        }

        void IEnumerator.Reset() { }

        /// <summary>
        /// Sorts by ascending priority, then by creation order. A null other makes this instance
        /// compare greater, so null entries sort first.
        /// </summary>
        public int CompareTo(WebRequest other)
        {
            if (ReferenceEquals(this, other))
            {
                return 0;
            }

            if (ReferenceEquals(null, other))
            {
                return 1;
            }

            var result = m_priority.CompareTo(other.m_priority);
            if (result != 0)
            {
                return result;
            }

            return m_order.CompareTo(other.m_order);
        }
    }
}
