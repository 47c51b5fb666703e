/*
 * Runs the startup of the match-3 scene. Initialization waits for the background and interface
 * controllers to exist and finish initializing, spawns a board, waits four frames, then hides the
 * board and panels instantly. After that an async sequence waits until the scene loader is hidden.
 * It runs the background's initial sequence alongside showing the board, the panels and, if one is
 * selected, the dragon. It then opens the level task window or moves straight on to a booster
 * suggestion. Cancel input only acts once this sequence is done, and observers are told through a
 * lazily created subject.
 */
using System;
using System.Collections;
using AM;
using AM.LazySystem;
using AM.MetaSystem;
using AM.SceneSystem;
using AM.Utils;
using AM.WindowSystem;
using LandaBex;
using UniRx;
using UniRx.Async;
using UnityEngine;

public class Match3Scene : SceneSingleton<Match3Scene>, IInputCancelHandler, ISceneLoadingElement {
    [SerializeField] [Range(0f, 10f)] [Tooltip("Delay before showing the dragon.")]
    private float m_dragonShowDelay = 0.3f;

    [SerializeField] private bool m_showTaskWindow;
    private bool m_cancelButtonReady;
    private Subject<bool> m_onPerformedInitialSequence;

    public bool PerformedInitialSequence { get; private set; }

    /// <summary>
    /// Created on first access, so OnFinalize completes it only when something subscribed or the
    /// sequence raised it.
    /// </summary>
    public Subject<bool> OnPerformedInitialSequence =>
        m_onPerformedInitialSequence ?? (m_onPerformedInitialSequence = new Subject<bool>());

    #region Lifetime

    protected override IEnumerator OnInitialize() {
        // Both controllers must exist and finish initializing before the board is spawned on the
        // interface controller.
        yield return UniTask.WaitUntil(() => SceneSingleton<M3_BackgroundController>.Instantiated).ToCoroutine();
        yield return SceneSingleton<M3_BackgroundController>.WaitUntilInitialized();

        yield return UniTask.WaitUntil(() => SceneSingleton<M3_InterfaceController>.Instantiated).ToCoroutine();
        yield return SceneSingleton<M3_InterfaceController>.WaitUntilInitialized();
        SceneSingleton<M3_InterfaceController>.Instance.SpawnNewBoard();

        yield return UniTask.DelayFrame(4).ToCoroutine();

        yield return SceneSingleton<M3_InterfaceController>.Instance.HideBoard(instant: true).ToCoroutine();
        yield return SceneSingleton<M3_InterfaceController>.Instance.HidePanels(instant: true).ToCoroutine();
    }

    protected override void OnAfterInitialize() {
        base.OnAfterInitialize();
        PerformInitialSequence().Forget();
    }

    protected override void OnFinalize() {
        base.OnFinalize();

        m_onPerformedInitialSequence?.OnCompleted();
    }

    #endregion

    private async UniTaskVoid PerformInitialSequence() {
        // Waits only while the loader is both initialized and visible; if it was never
        // initialized, the wait ends at once.
        await UniTask.WaitWhile(() =>
            Singleton<SceneLoader>.Initialized && Singleton<SceneLoader>.Instance.IsVisible);

        M3_InterfaceController m3in = SceneSingleton<M3_InterfaceController>.Instance;

        // Start showing level screen.
        UniTask initialSequence = SceneSingleton<M3_BackgroundController>.Instance.PlayInitialSequence();

        await m3in.ShowBoardAndPanels(instant: false);

        if (HasSelectedDragonForLevel()) {
            if (m_dragonShowDelay > 0f) {
                await UniTask.Delay(TimeSpan.FromSeconds(m_dragonShowDelay), ignoreTimeScale: true);
            }

            // A true result is treated as a timeout after 1.75 unscaled seconds: it is logged
            // below, and the idle animation still starts.
            UniTask<bool> showDragonTask =
                m3in.ShowDragon().TimeoutWithoutException(TimeSpan.FromSeconds(1.75), ignoreTimeScale: true);

            await showDragonTask;

            if (showDragonTask.Result) {
                Debug.LogError("Show dragon animation timed out!");
            }

            m3in.PlayIdleDragonAnim().Forget();
        }

        // Wait for initial sequence.
        await initialSequence;

        DisplayTaskWindow();

        // Both flags are set before the event fires, so subscribers and OnCancel already see the
        // finished state.
        m_cancelButtonReady = true;
        PerformedInitialSequence = true;

        OnPerformedInitialSequence?.OnNext(true);
    }

    private bool HasSelectedDragonForLevel() {
        return DragonSelector.Instance.SelectedDragon(MetaMatch3Level.CurrentLevel) != null;
    }

    private void DisplayTaskWindow() {
        // With the task window, the closed event and the booster suggestion wait for the window's
        // close callback, and nothing happens if WindowManager is not initialized; without the
        // task window, both run immediately.
        if (m_showTaskWindow) {
            if (Singleton<WindowManager>.Initialized) {
                Singleton<WindowManager>.Instance.OpenWindow<MetaWindow_LevelTasks>(
                    Singleton<SceneLoader>.Instance.Context,
                    new Action<Window, object>((_, __) => {
                        M3_EventSystem.Instance.InvokeLevelTaskWindowClosed();
                        StartCoroutine(ToolSuggestionCoroutine());
                    }));
            }
        } else {
            M3_EventSystem.Instance.InvokeLevelTaskWindowClosed();
            StartCoroutine(ToolSuggestionCoroutine());
        }
    }

    #region Input

    public void OnEnable() {
        InputManager.AddCancelHandler(this);
    }

    public void OnDisable() {
        InputManager.RemCancelHandler(this);
    }

    /// <summary>
    /// Returns true without opening anything until the initial sequence ends, while the tutorial
    /// fader or input blocker is active, and on main-path levels numbered 2 or lower; it returns
    /// false only when the screen manager or window manager is not initialized.
    /// </summary>
    public bool OnCancel() {
        if (!m_cancelButtonReady || Singleton<TutorialHelperManager>.Instance.FaderActive ||
            Singleton<TutorialHelperManager>.Instance.InputBlockerActive) {
            return true;
        }

        if (MetaMatch3Level.CurrentLevel.Path.PathType == MetaLevelPathType.Main &&
            MetaMatch3Level.CurrentLevel.Number <= 2) {
            return true;
        }

        if (SceneSingleton<CanvasScreenManager>.Initialized && Singleton<WindowManager>.Initialized) {
            Singleton<WindowManager>.Instance.OpenWindow<MetaWindow_LevelQuit>();
            return true;
        }

        return false;
    }

    #endregion

    private static IEnumerator ToolSuggestionCoroutine() {
        MetaMatch3Level level = MetaMatch3Level.CurrentLevel;
        MetaModel.MetaPowerUp passedPowerUp = level != null ? level.SuggestedPowerUp : null;

        // Skips unless the suggested power-up is an available, unlocked tool with a count of zero,
        // and either consecutive losses reach the threshold or lives are at or below theirs (&&
        // binds tighter than ||). Example: threshold 3 with 2 losses, and 1 life against a lives
        // threshold of 1, gives a suggestion; a missing lives object counts as not low.
        if (level == null ||
            passedPowerUp == null ||
            !passedPowerUp.Available ||
            passedPowerUp.Locked ||
            passedPowerUp.Count > 0 ||
            passedPowerUp as MetaModel.MetaTool == null ||
            level.Path.ConsecutiveLoses < MetaModel.MetaPreferences.Instance.SuggestionLossCount &&
            !(MetaControllers.Instance.Lives.GetObject()?.Count <=
              MetaModel.MetaPreferences.Instance.SuggestionLivesCount)) {
            yield break;
        }

        // Prevent repeating the booster offer
        if (level.Path.SuggestedBooster) {
            level.Path.SuggestedBooster = false;

            yield break;
        }

        // wait SceneLoader anim end
        if (Singleton<SceneLoader>.Instantiated) {
            SceneLoader sl = SceneLoader.EarlyInstance;

            while (sl != null && sl.IsVisible) yield return null;
        }

        level.Path.SuggestedBooster = true;

        // Ends once the window reaches Opened, or at once if OpenWindow returned null.
        MetaWindow_SuggestBooster w = Singleton<WindowManager>.Instance.OpenWindow<MetaWindow_SuggestBooster>();
        while (w != null && w.state != Window.State.Opened) yield return null;
    }

    bool ISceneLoadingElement.IsLoading() {
        return !Initialized;
    }
}
