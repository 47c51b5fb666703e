/*
 * Keeps the screen awake for the longest timeout that any live request asks for, counted from the
 * last touch. Once that time passes with no touch, it hands sleep back to the system setting.
 * Requests add themselves on construction and remove themselves on Dispose, and each change marks
 * the manager dirty. A micro coroutine started after initialization recomputes the timeout when
 * dirty and advances the idle timer every frame.
 */
using AM;
using AM.CameraSystem;
using Sirenix.OdinInspector;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;

public sealed class SleepTimeoutManager : Singleton<SleepTimeoutManager>
{
    private readonly List<SleepTimeoutRequest> m_requests = new List<SleepTimeoutRequest>(2);
    private bool m_dirty = true;

    /// <summary>
    /// Seconds since the last touch or timeout recompute, or -1 while the system setting controls
    /// sleep.
    /// </summary>
    private float m_elapsed = -1f;

    [ShowInInspector]
    public float Timeout { get; private set; }

    [ShowInInspector]
    public float ElapsedTime => m_elapsed;

    [ShowInInspector]
    public int ScreenSleepTimeoutSetting => Screen.sleepTimeout;

    private void RemoveRequest(SleepTimeoutRequest request)
    {
        if (request == null)
            return;

        if (!m_requests.Remove(request))
            return;

        m_dirty = true;
    }

    private void AddRequest(SleepTimeoutRequest request)
    {
        if (request == null)
            return;

        m_requests.Add(request);

        m_dirty = true;
    }

    #region Public methods
    public SleepTimeoutRequest Request(int sleepTimeout)
    {
        // NeverSleep maps to int.MaxValue so it wins the Max over requests. SystemSetting and zero
        // yield no request at all, and any other negative value throws.
        switch (sleepTimeout)
        {
            case SleepTimeout.NeverSleep:
                sleepTimeout = int.MaxValue;
                break;

            case SleepTimeout.SystemSetting:
            case 0:
                return null;
        }

        if (sleepTimeout < 0)
        {
            throw new ArgumentOutOfRangeException("sleepTimeout");
        }
        else
        {
            return new SleepTimeoutRequest(sleepTimeout);
        }
    }
    #endregion

    protected override void OnAfterInitialize()
    {
        base.OnAfterInitialize();

        // The loop runs on the main thread dispatcher rather than on this object, and ends itself
        // once the singleton is no longer instantiated.
        MainThreadDispatcher.StartUpdateMicroCoroutine(UpdateCoroutine());
    }

    private IEnumerator UpdateCoroutine()
    {
        while (true)
        {
            if (!Instantiated)
                yield break;

            if (Timeout > 0f)
            {
                // A touch restarts the idle timer, and if the timer had run out, the screen is
                // kept awake again.
                if (Input.touchCount > 0)
                {
                    if (m_elapsed < 0f)
                        Screen.sleepTimeout = SleepTimeout.NeverSleep;
                    m_elapsed = 0f;
                }
            }

            if (m_dirty)
            {
                // Requests of 30 and 120 give a timeout of 120. With no requests it is 0, which
                // returns control to the system setting. Any recompute restarts the timer from
                // zero.
                Timeout = m_requests.Count == 0 ? 0 : m_requests.Max(x => x.SleepTimeout);
                if (Timeout <= 0f)
                {
                    m_elapsed = -1f;
                    Screen.sleepTimeout = SleepTimeout.SystemSetting;
                }
                else
                {
                    m_elapsed = 0f;
                    Screen.sleepTimeout = SleepTimeout.NeverSleep;
                }
                m_dirty = false;
            }

            if (m_elapsed < 0f)
            {
                yield return null;
            }
            else if (m_elapsed < Timeout)
            {
                m_elapsed += Time.unscaledDeltaTime;
                yield return null;
            }
            else
            {
                // After Timeout seconds without a touch the system setting takes over until the
                // next touch or request change.
                m_elapsed = -1f;
                Screen.sleepTimeout = SleepTimeout.SystemSetting;
                yield return null;
            }
        }
    }

    /// <summary>
    /// A handle whose lifetime is the request. It adds itself only if the manager is instantiated
    /// at construction and removes itself at most once on Dispose.
    /// </summary>
    public sealed class SleepTimeoutRequest : IDisposable
    {
        private int sleepTimeout;
        public int SleepTimeout => sleepTimeout;

        private bool disposed = false;

        public SleepTimeoutRequest(int sleepTimeout)
        {
            this.sleepTimeout = sleepTimeout;

            if (Instantiated)
            {
                EarlyInstance.AddRequest(this);
            }
        }

        public void Dispose()
        {
            if (disposed)
                return;

            if (Instantiated)
            {
                EarlyInstance.RemoveRequest(this);
            }

            disposed = true;
        }
    }
}
