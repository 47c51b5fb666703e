/*
 * Debug cheats that win levels of a lazily referenced level path outside of play: CheatSkip wins
 * the current level, and CheatComplete wins levels until the path is finished. Each one closes the
 * top window and then runs a coroutine that waits until a window of the type captured at Start is
 * gone. The coroutine then wins levels with a fresh context, settles winter-event costs and
 * rewards, and reopens a window of that type on the path. The window captured at Start is used
 * only for its type, both for waiting and for reopening.
 */
using System.Collections;
using AM;
using AM.MetaSystem;
using AM.WindowSystem;
using UniRx;
using UnityEngine;
using System.Linq;

public class LevelPathCheats : MonoBehaviour
{
    [SerializeField] private LazyMetaObject m_pathLazy;
    private LandaBexWindow m_window;

    private void Start()
    {
        // Captures the topmost window at start-up, cast to LandaBexWindow.
        m_window = AM.Singleton<WindowManager>.Instance.GetTopWindow() as LandaBexWindow;
    }

    public void CheatSkip()
    {
        var path = m_pathLazy.MetaObject as MetaLevelPath;

        if (path == null)
            return;

        if (path.IsFinished)
        {
            Debug.LogWarning("Path already finished!");
            return;
        }

        WindowManager.Instance.GetTopWindow().CloseWindow();
        // The level is read before the window closes, so the coroutine wins the level that was
        // current when the cheat was triggered.
        MainThreadDispatcher.StartUpdateMicroCoroutine(SkipOneAndShow(path.CurrLevel, path));
    }

    private IEnumerator SkipOneAndShow(MetaMatch3Level level, MetaLevelPath path)
    {
        if (!WindowManager.Initialized)
            yield break;

        WindowManager wm = WindowManager.Instance;
        // Waits until the closing window is fully gone before changing progress and opening that
        // window type again.
        while (wm.GetOpenWindow(m_window.GetType()) != null)
            yield return null;
        
        if (level != null && !level.Finished)
        {
            // The win context uses zero moves and the seed that SeedController gives for this
            // level.
            var context = new Match3LevelContext {metaLevel = level, movesUsed = 0, seed = SeedController.GetSeed(level)};
            level.Win(context, true);
            yield return null;
        }
        
        HandleWinterEvent(path);

        // After a skip, the window shows the new current level, falling back to the last path
        // level when no current level exists.
        wm.OpenWindow(m_window.GetType(), new MetaAlternativeLevelExploreContext()
        {
            Path = path,
            Level = path.CurrLevel ? path.CurrLevel : path.LastPathLevel,
            AnimateProgressBar = false
        });
    }


    public void CheatComplete()
    {
        var path = m_pathLazy.MetaObject as MetaLevelPath;

        if (path == null)
            return;

        if (path.IsFinished)
        {
            Debug.LogWarning("Path already finished!");
            return;
        }

        WindowManager.Instance.GetTopWindow().CloseWindow();
        MainThreadDispatcher.StartUpdateMicroCoroutine(Complete(path));
    }

    private IEnumerator Complete(MetaLevelPath path)
    {
        if (!WindowManager.Initialized)
            yield break;

        WindowManager wm = WindowManager.Instance;
        while (wm.GetOpenWindow(m_window.GetType()) != null)
            yield return null;

        // Caps the loop at 100 wins, so a path whose current level never advances cannot loop
        // forever; it also stops on a missing or already finished current level.
        var tryCount = 100;
        while (!path.IsFinished && tryCount > 0)
        {
            var level = path.CurrLevel;
            if (level == null || level.Finished)
                break;

            var context = new Match3LevelContext {metaLevel = level, movesUsed = 0, seed = SeedController.GetSeed(level)};
            level.Win(context, true);
            
            tryCount--;
            yield return null;
        }
        
        HandleWinterEvent(path);

        wm.OpenWindow(m_window.GetType(), new MetaAlternativeLevelExploreContext()
        {
            Path = path,
            Level = path.LastPathLevel,
            AnimateProgressBar = false
        });
    }

    /// <summary>
    /// Acts only on winter-event paths: it takes the explore cost through its resource controller
    /// when one is set, then claims the rewards of the first winter event found, if any.
    /// </summary>
    private void HandleWinterEvent(MetaLevelPath path)
    {
        if (path.PathType == MetaLevelPathType.WinterEvent)
        {
            if (path.ExploreCost != null)
            {
                path.ExploreCost.CostResource.GetController().Take(path.ExploreCost.ClaimCost);
            }

            var winterEvent = AM.Singleton<MetaManager>.Instance.FindObjects<MetaTLEWinterEvent>().FirstOrDefault();
            winterEvent?.ClaimRewards();
        }
    }
}
