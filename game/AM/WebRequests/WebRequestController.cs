/*
 * Schedules all WebRequests on one shared component and runs at most 16 at once. Requests register
 * themselves on construction and report priority and status changes. Those reports only set dirty
 * flags, except that a finished request is removed and reset immediately. Each LateUpdate checks
 * running requests for stalled data and counts down retry delays. It re-sorts when flagged and,
 * after status changes, starts waiting requests in list order into the free slots unless paused.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

namespace AM.WebRequests
{
    public sealed class WebRequestController : Singleton<WebRequestController>
    {
        private const int MaxRunningRequests = 16;

        private readonly List<WebRequest> m_webRequests = new List<WebRequest>();

        /// <summary>
        /// Both flags are set by notifications and cleared in LateUpdate, so sorting and starting
        /// wait for the next LateUpdate after a change.
        /// </summary>
        private bool m_statusDirty;
        private bool m_orderDirty;
        private int m_currentOrder;
        private bool m_paused;

        public bool Paused
        {
            get { return m_paused; }
            set
            {
                if (value == m_paused)
                {
                    return;
                }

                m_paused = value;
                // Setting the flag makes the next LateUpdate start waiting requests after
                // unpausing, without waiting for another status change.
                m_statusDirty = true;
            }
        }

        protected override bool ShouldRestart => false;

        internal void NotifyCreated(WebRequest request)
        {
            m_webRequests.Add(request);
            m_orderDirty = true;
            m_statusDirty = true;
        }

        internal void NotifyPriority(WebRequest request)
        {
            m_orderDirty = true;
        }

        internal void NotifyStatus(WebRequest request)
        {
            // A final status removes the request from the list right away, even during this
            // component's own loops.
            if (request.Status.IsCompleted())
            {
                m_webRequests.Remove(request);
                request.InternalReset();
            }

            m_statusDirty = true;
        }

        internal int GetCurrentOrder()
        {
            // Returns the value before incrementing, so the first request gets order 0 and each
            // later one a larger, unique number.
            return m_currentOrder++;
        }

        /// <inheritdoc />
        protected override void OnAfterInitialize()
        {
            base.OnAfterInitialize();
            name = "{Singleton)WebRequestController";
        }

        // ReSharper disable once UnusedMember.Local
        [UsedImplicitly]
        private void LateUpdate()
        {
            // The loop walks backwards because CheckIsDead can give a request a final Error, and
            // NotifyStatus then removes it mid-loop. Removing at the current index doesn't shift
            // the entries still to visit.
            for (int i = m_webRequests.Count; i > 0; i--)
            {
                var webRequest = m_webRequests[i - 1];
                if (webRequest.Status == WebRequestStatus.Running)
                {
                    webRequest.CheckIsDead();
                }
            }

            HandleDelayed(Time.unscaledDeltaTime);
            if (m_orderDirty)
            {
                m_orderDirty = false;
                // List.Sort is not stable, but creation orders are unique, so equal priorities
                // still get a fixed order.
                m_webRequests.Sort();
            }
            if (m_statusDirty)
            {
                m_statusDirty = false;
                HandleRequests();
            }
        }

        private void HandleRequests()
        {
            // With 10 of 14 listed requests running, 6 slots are free and up to 6 waiting requests
            // begin in list order. With 16 running, nothing starts.
            int runningRequests = m_webRequests.Count(request => request.Status == WebRequestStatus.Running);
            if (runningRequests >= MaxRunningRequests)
            {
                return;
            }

            // This returns early only when every listed request is running; Delayed or Completing
            // entries make it fall through to a loop that finds nothing to start.
            if (runningRequests == m_webRequests.Count)
            {
                return;
            }

            if (Paused)
            {
                return;
            }

            // At least 1 here, since runningRequests is below the cap.
            int allowed = MaxRunningRequests - runningRequests;
            // Takes a snapshot because BeginAttempt changes statuses. Completing and Delayed
            // requests are skipped, so only requests waiting to start are begun here.
            foreach (var webRequest in m_webRequests.Where(request => request.Status != WebRequestStatus.Running && request.Status != WebRequestStatus.Delayed && !request.Status.IsCompletedOrCompleting()).Take(allowed).ToArray())
            {
                // BeginAttempt sets Running, which marks the status dirty again, so HandleRequests
                // runs once more on the next LateUpdate.
                webRequest.BeginAttempt();
            }
        }

        private void HandleDelayed(float deltaTime)
        {
            // A foreach works here because leaving Delayed only sets Pending, which never removes
            // entries from the list.
            foreach (var webRequest in m_webRequests)
            {
                webRequest.MoveFromDelayed(deltaTime);
            }
        }
    }

    public static class WebRequestStatusExtensions
    {
        public static bool IsCompleted(this WebRequestStatus status)
        {
            // These four statuses are final: NotifyStatus removes a request that reaches any of
            // them, and its enumerator stops.
            return status == WebRequestStatus.Completed || status == WebRequestStatus.NotFound || status == WebRequestStatus.Aborted || status == WebRequestStatus.Error;
        }

        public static bool IsCompletedOrCompleting(this WebRequestStatus status)
        {
            // Completing is added here so HandleRequests doesn't restart a request whose result is
            // being handled.
            return status == WebRequestStatus.Completing || status.IsCompleted();
        }
    }
}
