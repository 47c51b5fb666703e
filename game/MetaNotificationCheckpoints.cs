/*
 * Decides when to show the in-game notification-permission prompt.
 * NotificationPermissionCheckpoint is a workbook-loaded meta object. Its Initialize starts the
 * subclass's polling coroutine on the UniRx main-thread dispatcher, unless the checkpoint has
 * already fired. Each subclass waits for its own game situation, such as startup, a chosen name,
 * the last life spent or the first lottery spin, and then calls Trigger. Trigger records the
 * checkpoint as fired and opens the notifications window only while notifications are not fully
 * enabled.
 */
using System.Collections;
using System.Linq;
using System.Threading.Tasks;
using AM.LocaleSystem;
using AM.MetaSystem;
using AM.SceneSystem;
using AM.WindowSystem;
using AM.Workbook;
using UniRx;
using UniRx.Triggers;
using UnityEngine;

[WorkbookLoad("NotificationCheckpoints"), WorkbookAssetPath("NotificationCheckpoints")]
public abstract class NotificationPermissionCheckpoint : MetaObject
{
    #region Fields

    [SerializeField] bool m_enabled;

    [Header("Header")] [SerializeField]
    LocaleString m_header;

    [Header("Content")] [SerializeField] LocaleString m_content;

    Task m_Task;

    /// <summary>
    /// Marked as meta data, so this flag is what lets Initialize skip a checkpoint that has already
    /// fired.
    /// </summary>
    [MetaData] private bool m_triggered;

    #endregion

    #region Abstract

    protected abstract IEnumerator CheckpointCoroutine();

    #endregion

    #region Properties

    public bool Triggered
    {
        get { return m_triggered; }
        // Every write requests a meta save, if a MetaManager instance exists, so that a fired
        // checkpoint stays fired once saved.
        private set
        {
            m_triggered = value;
            MetaManager.RequestSaveIfHasInstance();
        }
    }

    public bool Enabled => m_enabled;

    public string Header => m_header.ToString();

    public string Content => m_content.ToString();

    #endregion

    #region Core

    /// <summary>
    /// UniRx micro coroutines advance only on yield return null, which is why every wait in the
    /// subclasses is written as a polling loop rather than WaitForSeconds.
    /// </summary>
    public void Initialize()
    {
        if (Triggered)
            return;

        MainThreadDispatcher.StartUpdateMicroCoroutine(CheckpointCoroutine());
    }

    /// <summary>
    /// The flag is set before the enabled check, so the checkpoint counts as used even when no
    /// window opens because notifications are already enabled in game and in the system.
    /// </summary>
    protected void Trigger()
    {
        Triggered = true;
        DevelopmentBase<Development>.Log("Triggered notification permission checkpoint " + name);

        if (NotificationPermissionsManager.EarlyInstance.AreNotificationsEnabled())
            return;

        var wm = WindowManager.EarlyInstance;

        wm.OpenWindow<MetaWindow_Notifications>(new NotificationWindowContext(Header, Content));
    }

    #endregion
}

public sealed class NotificationCheckpointStart : NotificationPermissionCheckpoint
{
    /// <summary>
    /// Fires once the loading screen is fully shown at startup, and holds the permissions manager's
    /// loading flag from the first loader frame until every window is closed again.
    /// </summary>
    protected override IEnumerator CheckpointCoroutine()
    {
        while (SceneLoader.Initialized == false)
            yield return null;

        NotificationPermissionsManager.SetLoading(true);
        yield return null;

        while (WindowManager.Initialized == false)
            yield return null;

        SceneLoader sli = SceneLoader.Instance;
        while (sli.IsVisible == false)
            yield return null;

        // Visibility alone is not enough: the loader state must also have reached Shown, so the
        // prompt appears over a settled loading screen.
        while (sli.State.HasValue == false || sli.State.Value != LoadingState.Shown)
            yield return null;

        Trigger();
        // One frame passes so the window opened by Trigger is on the stack before the loop below
        // checks for a top window; if Trigger opened nothing, the loop exits at once.
        yield return null;

        //Wait until windows are closed.
        WindowManager wm = WindowManager.Instance;
        while (wm.GetTopWindow() != null)
            yield return null;

        NotificationPermissionsManager.SetLoading(false);
    }
}

public sealed class NotificationCheckpointNameChosen : NotificationPermissionCheckpoint
{
    protected override IEnumerator CheckpointCoroutine()
    {
        MetaModel.MetaPreferences mp = MetaModel.MetaPreferences.Instance;
        while (mp.HasPlayerName == false)
            yield return null;

        while (WindowManager.Initialized == false)
            yield return null;

        //Wait until windows are closed.
        var wm = WindowManager.EarlyInstance;
        while (wm.GetTopWindow() != null)
            yield return null;

        // Waits about one second of real time after the last window closes, counted with unscaled
        // delta so a paused time scale does not stall it.
        for (float time = 1.0f; time > 0; time -= Time.unscaledDeltaTime)
            yield return null;

        Trigger();
    }
}

public sealed class NotificationCheckpointLastLife : NotificationPermissionCheckpoint
{
    protected override IEnumerator CheckpointCoroutine()
    {
        // If the controllers are not ready when Initialize runs, the coroutine ends and this
        // checkpoint stays untriggered for the rest of the session.
        if (MetaControllers.Initialized == false)
            yield break;

        MetaModel.MetaRenewableResource lives = MetaControllers.Instance.Lives.GetObject();
        if (lives == null)
        {
            DevelopmentBase<Development>.LogError(
                "[NotificationPermissionCheckpoint] Can not setup last life notification permission checkpoint - no lives resource.");
            yield break;
        }

        //Check for last life.
        SceneLoader sl = SceneLoader.EarlyInstance;
        float waitTime = 1.5f;
        // All four must hold at once: zero lives, no unlimited energy, loader hidden and player in
        // meta; for example, losing the last life inside a level waits until the player is back in
        // meta.
        while (lives.Count > 0 || lives.UnlimitedEnergy || sl.IsVisible || sl.InMeta == false)
            yield return null;
        // A 1.5 second real-time pause after the condition holds, so the prompt does not appear in
        // the same frame as the return to meta.
        while (waitTime > 0.0f)
        {
            yield return null;
            waitTime -= Time.unscaledDeltaTime;
        }

        Trigger();
    }
}

public sealed class NotificationCheckpointLotteryUnlock : NotificationPermissionCheckpoint
{
    private MetaLotteryConfiguration m_lottery;

    /// <summary>
    /// Uses the first lottery configuration found; fires after the lottery is unlocked and then
    /// spun once, when the screen has stayed clear of loaders and windows.
    /// </summary>
    protected override IEnumerator CheckpointCoroutine()
    {
        m_lottery = Meta.EarlyInstance.FindObjects<MetaLotteryConfiguration>().FirstOrDefault();

        if (m_lottery == null)
        {
            DevelopmentBase<Development>.LogError(
                "[NotificationPermissionCheckpoint] Can not setup lottery notification permission checkpoint - no lottery configuration");
            yield break;
        }


        while (m_lottery.Locked)
            yield return null;

        //Wait for spin
        ObservableYieldInstruction<Unit> eventYield = MetaLotteryConfiguration.OnSpin.Take(1).ToYieldInstruction();
        while (eventYield.IsDone == false)
            yield return null;

        while (WindowManager.Instantiated == false || SceneLoader.Instantiated == false)
            yield return null;

        bool wait = true;
        var sl = SceneLoader.EarlyInstance;
        var wm = WindowManager.EarlyInstance;
        // Needs one clear check, a 0.5 s wait, then a second clear check in a row. Trace: first
        // pass clear, wait starts true, so it is set false and 0.5 s passes; second pass clear
        // with wait false, so the loop breaks. A window seen in between sets wait back to true and
        // restarts the sequence.
        do
        {
            if (sl != null && sl.IsVisible)
            {
                wait = true;
                yield return null;
                continue;
            }

            if (wm != null && wm.GetTopWindow() != null)
            {
                wait = true;
                yield return null;
                continue;
            }

            if (wait == false)
                break;

            wait = false;
            // A timer on the main-thread scheduler that ignores time scale, so the 0.5 s is real
            // time.
            ObservableYieldInstruction<long> waitYield =
                Observable.Timer(System.TimeSpan.FromSeconds(0.5), Scheduler.MainThreadIgnoreTimeScale)
                    .ToYieldInstruction();
            while (waitYield.IsDone == false)
                yield return null;
        } while (true);

        Trigger();
    }
}
