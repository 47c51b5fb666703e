/*
 * Sets up the meta map scene once the canvas screen manager is initialized. When the loader
 * context comes from a match-3 level, it switches to the map screen, waits for it to open, and
 * opens a follow-up window chosen by the path type: dragon explore, winter event or daily
 * challenge. On the first three main-path levels it shows a gameplay-loop window once per session
 * after the quest window closes. It also fires a first-metamap-start event after the menu screen
 * closes. IsLoading reports true until this setup has finished.
 */
using System;
using System.Collections;
using System.Linq;
using AM;
using AM.MetaSystem;
using AM.SceneSystem;
using AM.WindowSystem;
using LandaBex;
using UnityEngine;
using Screen = AM.ScreenSystem.Screen;

[RequireComponent(typeof(Camera))]
public class MetaScene : MonoBehaviour, ISceneLoadingElement, ISceneLoadedHandler {
    [SerializeField] private GameObject m_mapRoot;

    /// <summary>
    /// Set at the end of Start, and read through IsLoading by the scene loading system.
    /// </summary>
    private bool m_initialized;
    /// <summary>
    /// Limits the gameplay-loop window to one showing, and is reset whenever the app resumes from
    /// pause.
    /// </summary>
    private bool m_gameplayLoopShownInSession;

    public bool IsLoading() {
        return !m_initialized;
    }

    private IEnumerator Start() {
        yield return SceneSingleton<CanvasScreenManager>.WaitUntilInitialized();

        yield return SetupInitialScreen();

        m_initialized = true;
    }

    private void OnDestroy() {
        if (Singleton<WindowManager>.Initialized) {
            // Removing a handler that was never added has no effect, so this runs whatever the
            // level number was at setup.
            Singleton<WindowManager>.Instance.WindowClosed -= TryShowGameplayLoopWindow;
        }
    }

    #region Quest stuff

    private IEnumerator SetupInitialScreen() {
        if (MetaLevelPath.MainPath.CurrLevelNumber <= 3) {
            Singleton<WindowManager>.Instance.WindowClosed += TryShowGameplayLoopWindow;
        }

        // Force start of dragon/winter quest
        Match3LevelContext match3Context = Singleton<SceneLoader>.Instance.Context as Match3LevelContext;
        CanvasScreenMap screen;
        if (match3Context != null) {
            screen = SceneSingleton<CanvasScreenManager>.Instance.SwitchScreen<CanvasScreenMap>(match3Context);

            // wait for scrollable end scrolling
            while (screen.state != Screen.State.Opened) {
                yield return null;
            }

            if (match3Context.metaLevel.Path.PathType == MetaLevelPathType.Dragon) {
                bool AnimateProgressBar;
                MetaMatch3Level level;
                // A dragon path with no current level is treated as completed, so its last level
                // is shown with an animated progress bar; otherwise the bar animates only when the
                // current level has zero tries.
                if (match3Context.metaLevel.Path.CurrLevel == null) {
                    level = match3Context.metaLevel.Path.LastPathLevel;
                    AnimateProgressBar = true;
                } else {
                    level = match3Context.metaLevel.Path.CurrLevel;
                    AnimateProgressBar = level.Tries == 0;
                }

                MetaAlternativeLevelExploreContext context = new MetaAlternativeLevelExploreContext {
                    Level = level,
                    AnimateProgressBar = AnimateProgressBar
                };

                // force the window to be opened within the scene loader context
                if (Singleton<SceneLoader>.Initialized &&
                    Singleton<SceneLoader>.Instance.IsVisible &&
                    Singleton<WindowQueueManager>.Initialized) {
                    Singleton<WindowQueueManager>.Instance.Add<MetaWindow_AlternativeLevelExplore>(context);
                } else {
                    Singleton<WindowManager>.Instance.OpenWindow<MetaWindow_AlternativeLevelExplore>(context);
                }
            } else if (match3Context.metaLevel.Path.PathType == MetaLevelPathType.WinterEvent) {
                MetaTLEWinterEvent e = Singleton<MetaManager>.Instance.FindObjects<MetaTLEWinterEvent>().FirstOrDefault();

                // Opens only for an active event while neither the explore window nor the daily
                // challenge window is queued, and the sky switches to night first if the
                // background controller exists.
                if (e != null &&
                    e.Active &&
                    !Singleton<WindowQueueManager>.Instance.IsQueueContains<MetaWindow_LevelExplore>() &&
                    !Singleton<WindowQueueManager>.Instance.IsQueueContains<MetaWindow_DailyChallenge>()) {
                    if (SceneSingleton<MetaBackgroundController>.Instantiated) {
                        (SceneSingleton<MetaBackgroundController>.EarlyInstance)
                            .SwitchTo(MetaBackgroundController.Skies.Night);
                    }

                    Singleton<WindowManager>.Instance.OpenWindow<MetaWindow_TLEWinterEvent>();
                }
            } else if (match3Context.metaLevel.Path.PathType == MetaLevelPathType.Challenge) {
                // Shows the finished window when the challenge is inactive, or when this level is
                // unfinished and no lives remain; otherwise it offers the next challenge level.
                if (!Singleton<MetaDailyChallengeManager>.Instance.Object.Active ||
                    (!match3Context.metaLevel.Finished && Singleton<MetaDailyChallengeManager>.Instance.Object.NoMoreLives)) {
                    Singleton<WindowQueueManager>.Instance.OpenWhenPossible<MetaWindow_DailyChallengeFinished>();
                } else {
                    Singleton<WindowQueueManager>.Instance.OpenWhenPossible<MetaWindow_DailyChallenge>(
                        Singleton<MetaDailyChallengeManager>.Instance.Object.GetNextChallengeLevel());
                }
            }
        }

        // check if user used cheat to jump to gamescreen
        if (IntroSceneCheats.UsingCheatSkip) {
            // Cleared first, so a later load of the scene does not repeat the switch.
            IntroSceneCheats.UsingCheatSkip = false;

            screen = SceneSingleton<CanvasScreenManager>.Instance.SwitchScreen<CanvasScreenMap>(match3Context);

            // wait for scrollable end scrolling
            while (screen.state != Screen.State.Opened) {
                yield return null;
            }
        }
    }

    private void TryShowGameplayLoopWindow(Window window) {
        // Reacts only to the quest window closing, once per session, and not when flames count
        // zero; a missing flames object compares as not zero and does not block.
        if (window.GetType() != typeof(MetaWindow_Quest) ||
            m_gameplayLoopShownInSession ||
            Singleton<MetaControllers>.Instance.Flames.GetObject()?.Count == 0) {
            return;
        }

        if (MetaLevelPath.MainPath.CurrLevelNumber <= 3) {
            Singleton<WindowManager>.Instance.OpenWindow<MetaWindow_MainLoop>();
        }

        // Set even above level 3, so later quest closings in the same session are ignored.
        m_gameplayLoopShownInSession = true;
    }

    private void OnApplicationPause(bool pauseStatus) {
        // check gameloop shown each session
        if (!pauseStatus) {
            m_gameplayLoopShownInSession = false;
        }
    }

    public void OnSceneLoaded() {
        if (MetaInitialFlow.Instance == null ||
            !Singleton<EventsManager>.Initialized ||
            MetaLevelPath.MainPath == null) {
            return;
        }

        // in first meta screen
        if (Singleton<SceneLoader>.Instance.InMeta && MetaLevelPath.MainPath.CurrLevelNumber <= 3) {
            StartCoroutine(WaitForMenuClosed());
        }
    }

    private IEnumerator WaitForMenuClosed() {
        if (!SceneSingleton<CanvasScreenManager>.Initialized) {
            yield break;
        }

        Screen currentScreen = SceneSingleton<CanvasScreenManager>.Instance.Current;

        // The screen is captured once; if it is not the menu screen, the loop ends at once and the
        // event fires immediately.
        while (currentScreen.GetType() == typeof(CanvasScreenMenu) && currentScreen.state != Screen.State.Closed) {
            yield return null;
        }

        Singleton<EventsManager>.Instance.FireFirstMetamapStart();
    }

    #endregion
}
