/*
 * Tracks whether the device can reach the Internet by pinging a randomly picked address from a
 * configured list on each test cycle, driven from Update. A ping is started in one frame and then
 * polled in later frames until it finishes or times out. OnResult records the outcome, restarts
 * the wait between tests and counts consecutive failures. The Connected property raises
 * OnStateChanged only on a real change, while the NotConnected error flag is set on the first
 * failure and cleared on the first success. No ping is sent until initialization has finished, but
 * loss of platform reachability is handled even before that.
 */
using System;
using System.Collections;
using System.Linq;
using System.Text.RegularExpressions;
using AM;
using UniRx;

using System.Collections.Generic;
using UnityEngine;
 
 
using Sirenix.OdinInspector;

#pragma warning disable 

public class InternetManager : Singleton<InternetManager>
{
[DevelopmentChannel("InternetManager", Color = "yellow")]
internal class Development : DevelopmentBase<Development> { }

    private readonly FlagsHolder<InternetManagerErrorFlags> m_errorFlags =
        new FlagsHolder<InternetManagerErrorFlags>();

    [Flags]
    public enum InternetManagerErrorFlags
    {
        None = 0,
        NotConnected = 1 << 0
    }

    private const string IPPattern = "^([1-9]|[1-9][0-9]|1[0-9][0-9]|2[0-4][0-9]|25[0-5])(\\.([0-9]|[1-9][0-9]|1[0-9][0-9]|2[0-4][0-9]|25[0-5])){3}$";

    public InternetManagerErrorFlags ErrorFlags => (InternetManagerErrorFlags) m_errorFlags.Value;
    public event Action ErrorFlagsChanged
    {
        add => m_errorFlags.Add(value);
        remove => m_errorFlags.Remove(value);
    }

    [Tooltip("Max number of attempts before acknowledging a disconnect.")]
    [SerializeField] private int m_attempts = 5;

    /// <summary>
    /// Counts consecutive failed pings; it goes back to zero on any success or when the platform
    /// reports no reachability.
    /// </summary>
    private int m_attemptCount = 0;
    /// <summary>
    /// Starts true, so the app is treated as online until tests show otherwise.
    /// </summary>
    private bool m_connected = true;
    [Tooltip("IP addresses to test for Internet connection.")]
    [SerializeField] private string[] m_ip = new string[] { "1.1.1.1", "8.8.8.8" };

    /// <summary>
    /// App property that, when set, replaces m_ip with its comma-separated addresses, so a run or
    /// a test can point the connection test at a machine of its own (for example "127.0.0.1").
    /// </summary>
    public const string PingAddressesProperty = "AM_InternetPingAddresses";
    /// <summary>
    /// Holds the ping in flight; null means the next Update after the wait starts a new one.
    /// </summary>
    private Ping m_current = null;
    private float m_currentStartTime = 0f;

    /// <summary>
    /// Setting the same value does nothing, so OnStateChanged fires only on real transitions and
    /// m_connectedTime keeps the moment the current connected stretch began.
    /// </summary>
    private bool Connected
    {
        get => m_connected;
        set
        {
            if (value == m_connected)
                return;

            m_connected = value;
            if (m_connected)
                m_connectedTime = Time.realtimeSinceStartup;
            else
                m_connectedTime = -1f;

            OnStateChanged.OnNext(value);
        }
    }
    [Tooltip("Time in seconds, before a test attempt times out.")]
    [SerializeField] private float m_timeout = 1.5f;
    [Tooltip("Wait time in seconds between connection test attempts.")]
    [SerializeField] private float m_waitTime = 0.5f;
    private float m_waitTimeLeft = 0f;
    public readonly Subject<bool> OnStateChanged = new Subject<bool>();

    private float m_connectedTime = -1f;
    public float ConnectedTime
    {
        // Gives seconds spent connected since the last switch to connected, or -1 while
        // disconnected; for example, connected at 10 s real time and read at 25 s gives 15.
        get => m_connectedTime < 0f ? -1f : Time.realtimeSinceStartup - m_connectedTime;
    }

    private bool m_initialized = false;

    /// <summary>
    /// Takes an optional comma-separated address list from the app property and trims the entries.
    /// It drops null and malformed entries and throws if nothing usable remains, so Update can
    /// always index m_ip. It also clamps the inspector values to at least one attempt, a timeout of
    /// at least 1.5 seconds and a non-negative wait.
    /// </summary>
    protected override IEnumerator OnInitialize()
    {
        var ipOverride = AM.Android.Platform.GetAppProperty(PingAddressesProperty);
        if (!string.IsNullOrWhiteSpace(ipOverride))
            m_ip = ipOverride.Split(',');

        if (m_ip == null || m_ip.Length == 0)
            throw new ArgumentException("No specified IP adresses!");

        m_ip = m_ip
            .Where(ip => ip != null)
            .Select(ip => ip.Trim())
            .Where(ip => Regex.IsMatch(ip, IPPattern))
            .ToArray();

        if (m_ip.Length == 0)
            throw new ArgumentException("No specified IP adresses!");

        m_attempts = Mathf.Max(1, m_attempts);
        m_timeout = Mathf.Max(1.5f, m_timeout);
        m_waitTime = Mathf.Max(0f, m_waitTime);

        OnStateChanged.Subscribe(x => Development.Log("Current state: " + (x ? "connected" : "disconnected")));

        // m_connected starts true without going through the setter, so the connected time is
        // stamped here instead.
        m_connectedTime = Time.realtimeSinceStartup;
        m_initialized = true;
        yield break;
    }

    public bool IsConnected()
    {
        // Platform reachability is read live, so a lost network reads as offline at once, even
        // before Update has run.
        return Connected && Application.internetReachability != NetworkReachability.NotReachable;
    }

    private void Update()
    {
        // Runs before the initialization check. A lost network drops any pending ping, resets the
        // failure count and marks the state disconnected at once, without waiting for m_attempts
        // failures.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            m_current = null;
            m_attemptCount = 0;
            Connected = false;

            if (!m_errorFlags.IsSet(InternetManagerErrorFlags.NotConnected))
                m_errorFlags.Set(InternetManagerErrorFlags.NotConnected);

            return;
        }
        
        if (!m_initialized)
            return;

        if (m_waitTimeLeft > 0f)
        {
            m_waitTimeLeft -= Time.unscaledDeltaTime;
            return;
        }

        if (m_current == null)
        {
            // A new target is drawn at random from the valid addresses on every cycle; the ping is
            // only started here, and its result is polled in later frames.
            var ip = m_ip[UnityEngine.Random.Range(0, m_ip.Length)];
            m_current = new Ping(ip);
            m_currentStartTime = Time.unscaledTime;
            return;
        }

        // A finished ping with a time of 0 or less counts as a failure, as does one still pending
        // after m_timeout unscaled seconds.
        if (m_current.isDone)
            OnResult(m_current.time > 0);
        else
        {
            if (Time.unscaledTime > m_currentStartTime + m_timeout)
                OnResult(false);
        }
    }

    /// <summary>
    /// With the defaults (5 attempts, 1.5 s timeout, 0.5 s wait), an address that never answers
    /// costs about 2 s per failed attempt. Connected therefore turns false only after about 10 s,
    /// while the NotConnected flag is already set after the first failure.
    /// </summary>
    private void OnResult(bool success)
    {
        m_current = null;
        // Every result, success or failure, starts the wait before the next ping.
        m_waitTimeLeft = m_waitTime;

        if (success)
        {
            m_attemptCount = 0;
            Connected = true;

            if (m_errorFlags.IsSet(InternetManagerErrorFlags.NotConnected))
                m_errorFlags.Clear(InternetManagerErrorFlags.NotConnected);
        }
        else
        {
            ++m_attemptCount;
            if (m_attemptCount >= m_attempts)
                Connected = false;

            if (!m_errorFlags.IsSet(InternetManagerErrorFlags.NotConnected))
                m_errorFlags.Set(InternetManagerErrorFlags.NotConnected);
        }
    }

    /// <summary>
    /// Checks once per frame and finishes only when IsConnected turns true.
    /// </summary>
    public IEnumerator WaitUntilConnected()
    {
        while (!IsConnected())
            yield return null;
    }
    
    public async UniRx.Async.UniTask WaitUntilConnectedTask()
    {
        while (!IsConnected())
            await UniRx.Async.UniTask.Yield(UniRx.Async.PlayerLoopTiming.Update);
    }

    /// <summary>
    /// Regaining focus, or resuming from pause, skips any remaining wait so the next Update starts
    /// a new test right away.
    /// </summary>
    private void OnApplicationFocus(bool hasFocus)
    {
        if (hasFocus)
        {
            m_waitTimeLeft = 0f;
        }
    }

    private void OnApplicationPause(bool pauseStatus)
    {
        if (!pauseStatus)
        {
            m_waitTimeLeft = 0f;
        }
    }
}
