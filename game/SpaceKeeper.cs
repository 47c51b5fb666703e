/*
 * Tracks free disk space against a required amount and sets an OutOfSpace error flag while free
 * space is below it. Refresh reads the platform's free space and sets or clears the flag only when
 * the state changes, logging each transition. It runs after the locale system initializes, every
 * two real-time seconds once the scene loader and bundle manager are initialized, and on resume or
 * regained focus. It also runs on each change of RequiredFreeSpace and at each HasEnoughFreeSpace
 * call. A native one-button dialog can be awaited to tell the player that space is out.
 */
using AM;
using AM.Android;
using AM.BundleSystem;
using AM.LocaleSystem;
using System;
using System.Collections;
using UniRx;
using UniRx.Async;
using UnityEngine;

[StaticPrefab("Assets/_Prefabs/Singletons/(Singleton)SpaceKeeper.prefab")]
public sealed class SpaceKeeper : Singleton<SpaceKeeper>
{
    [DevelopmentChannel("SpaceKeeper", Color = "#00FFFF")]
    internal sealed class Development : DevelopmentBase<Development> { }

    /// <summary>
    /// Bit flags, so several errors can be set at once; ErrorFlags casts the holder's value back to
    /// this type.
    /// </summary>
    [Flags]
    public enum SpaceKeeperErrorFlags
    {
        None = 0,
        OutOfSpace = 1 << 0,
        Unspecified = 1 << 30,
    }

    [SerializeField]
    private LocaleString m_outOfSpaceTitle;
    [SerializeField]
    private LocaleString m_outOfSpaceMessage;
    [SerializeField]
    private LocaleString m_outOfSpaceButton;

    public long DiskFreeSpace { get; private set; }

    /// <summary>
    /// Subscriptions are forwarded to the flags holder itself.
    /// </summary>
    public event Action ErrorFlagsChanged
    {
        add
        {
            m_errorFlags.Add(value);
        }
        remove
        {
            m_errorFlags.Remove(value);
        }
    }

    public long RequiredFreeSpace
    {
        get
        {
            return m_requiredFreeSpace;
        }
        set
        {
            // Assigning the same value does nothing, while a new value is checked at once through
            // Refresh.
            if (value == m_requiredFreeSpace)
                return;

            m_requiredFreeSpace = value;
            Refresh();
        }
    }

    public SpaceKeeperErrorFlags ErrorFlags => (SpaceKeeperErrorFlags)m_errorFlags.Value;

    readonly FlagsHolder<SpaceKeeperErrorFlags> m_errorFlags = new FlagsHolder<SpaceKeeperErrorFlags>();

    const float TimeBetweenRefreshCalls = 2f;
    float m_lastRefreshTime = 0;

    /// <summary>
    /// Starts at -1, so until a requirement is set, non-negative free space is never below it and
    /// the flag stays clear.
    /// </summary>
    private long m_requiredFreeSpace = -1;

    protected override IEnumerator OnInitialize()
    {
        yield return LocaleSystem.WaitUntilInitialized();

        Refresh();

        MainThreadDispatcher.StartUpdateMicroCoroutine(RefreshMicroCoroutine());
    }

    private IEnumerator RefreshMicroCoroutine()
    {
        while(true)
        {
            yield return null;

            if (!Instantiated)
                yield break;

            if (!Initialized)
                continue;

            if (!SceneLoader.Initialized)
                continue;

            if (!BundleManager.Initialized)
                continue;

            var strongThis = this;
            var time = Time.realtimeSinceStartup;
            // Refresh also stamps m_lastRefreshTime, so refreshes from events or
            // HasEnoughFreeSpace push the next timed refresh back by two seconds.
            if (time - m_lastRefreshTime >= TimeBetweenRefreshCalls)
            {
                m_lastRefreshTime = time;
                strongThis.Refresh();
            }
        }
    }

    private void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
            return;

        Refresh();
    }

    private void OnApplicationFocus(bool hasFocus)
    {
        if (!hasFocus)
            return;

        Refresh();
    }

    public void Refresh()
    {
        DiskFreeSpace = Platform.DiskFreeSpace;

        if(DiskFreeSpace < RequiredFreeSpace)
        {
            // Checking the flag first means each transition is logged and flagged once, not on
            // every timed refresh.
            if(!m_errorFlags.IsSet(SpaceKeeperErrorFlags.OutOfSpace))
            {
                Development.LogError(string.Format("Not enough free space! Required = {0}, Available = {1}", RequiredFreeSpace, DiskFreeSpace));
                m_errorFlags.Set(SpaceKeeperErrorFlags.OutOfSpace);
            }
        }
        else
        {
            if (m_errorFlags.IsSet(SpaceKeeperErrorFlags.OutOfSpace))
            {
                Development.Log(string.Format("Current free space: {0}", DiskFreeSpace));
                m_errorFlags.Clear(SpaceKeeperErrorFlags.OutOfSpace);
            }
        }

        m_lastRefreshTime = Time.realtimeSinceStartup;
    }

    public bool HasEnoughFreeSpace(long? requiredSpace = null)
    {
        Refresh();
        var required = requiredSpace ?? RequiredFreeSpace;
        // A requirement of zero or less, including the default of -1, always counts as enough.
        if (required <= 0)
            return true;

        var free = DiskFreeSpace;

        return free >= required;
    }

    public async UniTask DisplayOutOfSpaceNativeDialog()
    {
        bool wait = true;

        // The callback only clears wait, so the returned task completes once the player presses
        // the button.
        NPBinding.UI.ShowAlertDialogWithSingleButton(m_outOfSpaceTitle, m_outOfSpaceMessage, m_outOfSpaceButton, (pressed) =>
        {
            wait = false;
            Debug.Log("Pressed: " + pressed);
        });

        // UniTask.WaitUntil checks the condition each frame until the callback has run.
        await UniTask.WaitUntil(() => !wait);
    }
}
