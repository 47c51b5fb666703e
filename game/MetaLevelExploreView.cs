/*
 * A play button that opens the level explore window for the main path's current level. When
 * m_loadMeta is set and the meta scene is not loaded, it queues that window through
 * WindowQueueManager. It then switches to meta, passing a Match3LevelContext taken from an
 * existing window or built from the current level. Otherwise it closes the top window, but only
 * once that window is fully open, and opens the explore window directly. Only that direct branch
 * clears m_enable, and nothing in this class sets it back.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;

using AM;
using AM.MetaSystem;
using AM.WindowSystem;
using LandaBex;

public class MetaLevelExploreView : MetaView
{
    [SerializeField] Button m_playButton;
    [SerializeField] bool m_loadMeta = false;

    bool m_enable = true;

    public override bool AcceptsObject(MetaObject value) => true; //accepts any object, since we're not actually using the object

    /// <summary>
    /// Presses are ignored once one has gone through (m_enable cleared).
    /// </summary>
    protected override void OnInitialize()
    {
        m_playButton.OnClickAsObservable().Where(_ => m_enable).Subscribe(_ => PlayButtonClicked()).AddTo(this);
    }

    void PlayButtonClicked()
    {
        if(!Singleton<WindowManager>.Initialized || !Singleton<SceneLoader>.Initialized)
            return;

        var sceneLoader = Singleton<SceneLoader>.Instance;

        var winManager = Singleton<WindowManager>.Instance;

        if(m_loadMeta && !sceneLoader.InMeta)
        {
            Singleton<WindowQueueManager>.Instance.Add<MetaWindow_LevelExplore>(MetaLevelPath.MainPath.CurrLevel, true, int.MaxValue);
            sceneLoader.SwitchToMeta(SceneLoader.Priority.Default, GetContext());
        }
        else
        {
            Window window = winManager.GetTopWindow();
            if(window.state != Window.State.Opened)
                return;

            m_enable = false;

            winManager.CloseWindow(window);

            var levelPath = MetaLevelPath.MainPath;

            winManager.OpenWindow<MetaWindow_LevelExplore>(levelPath.CurrLevel);
        }
    }

    Match3LevelContext GetContext()
    {
        // Reuses the context of the first returned window that holds a Match3LevelContext, so its
        // moves used and seed carry into the scene switch.
        var windows = Singleton<WindowManager>.Instance.GetWindows(true);
        Match3LevelContext context = null;
        foreach(var win in windows)
        {
            if(win.context is Match3LevelContext ctxt)
            {
                context = ctxt;
                break;
            }
        }
        // The fallback rebuilds the context from the level itself: with MovesCount 30 and
        // MovesLeft 12, movesUsed is 18. If MainPath or its CurrLevel is null, null is returned.
        if(context == null)
        {
            MetaMatch3Level metaLevel = MetaLevelPath.MainPath?.CurrLevel;
            if(metaLevel != null)
            context = new Match3LevelContext()
            {
                metaLevel = metaLevel,
                movesUsed = metaLevel.MovesCount - metaLevel.MovesLeft,
                seed = SeedController.GetSeed(metaLevel)
            };
        }
        return context;
    }
}
