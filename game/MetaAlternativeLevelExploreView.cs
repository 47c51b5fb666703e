/*
 * Binds a play button to a level path. A press only goes through when the top window is fully
 * open. It then optionally closes that window and opens a window of the configured type for the
 * path's current level, or for its last level once the path is finished. From that point m_enable
 * blocks further presses until any window closes. The WindowClosed handler that restores it is
 * attached in OnInitialize and detached in OnFinalize.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;

using Utils;

using AM;
using AM.MetaSystem;
using AM.WindowSystem;
using LandaBex;

public class MetaAlternativeLevelExploreView : MetaView<MetaLevelPath>
{
    [SerializeField] Button m_playButton;
    /// <summary>
    /// The type name is resolved by reflection on each press, and the inspector attribute limits it
    /// to concrete user types derived from MetaWindow_LevelExplore.
    /// </summary>
    [SerializeField, NotEmptyOrWhitespace, TypeProperty(OnlyUserAssemblies = true, AllowAbstract = false, BaseType = typeof(MetaWindow_LevelExplore))]
        string m_windowType;
    [SerializeField] bool m_closeTopWindow = false;

    bool m_enable = true;

    void PlayButtonClicked()
    {
        if(!Singleton<WindowManager>.Initialized) return;

        var manager = Singleton<WindowManager>.Instance;

        var topWindow = manager.GetTopWindow();
        if(topWindow.state != Window.State.Opened)
            return;

        // m_enable is cleared before the null-path check. A press that then finds no path still
        // blocks presses until some window closes.
        m_enable = false;

        if(m_closeTopWindow)
            manager.CloseWindow(topWindow);

        var path = GetObject();
        if(path == null)
            return;

        // A finished path opens at LastPathLevel, an unfinished one at CurrLevel, and the path
        // itself is passed along in the context.
        var targetLevel = path.IsFinished ? path.LastPathLevel : path.CurrLevel;

        var windowType = Reflection.GetType(m_windowType);

        manager.OpenWindow(windowType, new MetaAlternativeLevelExploreContext()
        {
            Level = targetLevel,
            AnimateProgressBar = false,
            Path = path
        });
    }

    void OnWindowClosed(Window window) => m_enable = true;

    /// <summary>
    /// Presses are ignored from one that went through (m_enable cleared) until a window closes.
    /// </summary>
    protected override void OnInitialize()
    {
        m_playButton.OnClickAsObservable().Where(_ => m_enable).Subscribe(_ => PlayButtonClicked()).AddTo(this);
        if(Singleton<WindowManager>.Initialized)
            Singleton<WindowManager>.Instance.WindowClosed += OnWindowClosed;
    }

    protected override void OnFinalize()
    {
        if(Singleton<WindowManager>.Initialized)
            Singleton<WindowManager>.Instance.WindowClosed -= OnWindowClosed;
    }
}
