/*
 * Drives five slide panels (left, right, top, bottom and resources) from mode values, so the
 * match-three HUD shows the parts that the current screen or the topmost configured window asks
 * for. Modes come from the current Match3CanvasScreen's HUDConfig, or from a
 * CanvasScreenMatch3HUDConfig component on a window that is opening, and they are restored when
 * that window closes. A changed mode first slides a shown or moving panel out. The panel's OnHide
 * event, subscribed in Start, then runs the matching AdjustTo method, which slides it back in when
 * the new mode is not hidden. Start also binds the level views to the loaded level and wires the
 * buttons to open windows.
 */
using System;
using AM;
using AM.MetaSystem;
using AM.ScreenSystem;
using AM.WindowSystem;
using LandaBex;
using System.Linq;
using Spine.Unity.Examples;
using UnityEngine;
using UnityEngine.UI;
using Utils;

[StaticPrefab("Assets/_Bundles/UI/UI_Commons/Prefabs/MetaScreens/Screen_Match3HUD.prefab")]
[StaticPrefabScene("Assets/_Scenes/MetaScreens/Screen_Match3HUD.unity")]
public class CanvasScreenMatch3HUD : ScreenHUD
{
    /// <summary>
    /// Any value other than Hidden makes AdjustToBottomMode slide the bottom panel in.
    /// </summary>
    public enum BottomPanelMode
    {
        Hidden = 0,
        Default = 1
    }

    /// <summary>
    /// Back slides the panel in like Default and also activates m_buttonBack; Default and Hidden
    /// leave that button inactive.
    /// </summary>
    public enum LeftPanelMode
    {
        Hidden = 0,
        Default = 1,
        Back = 2
    }

    /// <summary>
    /// Flags: any mix of counters may show, e.g. Coins | Lives = 6 shows two counters.
    /// </summary>
    [Flags]
    public enum ResourcesPanelMode
    {
        None = 0,
        Flames = 1 << 0,
        Coins = 1 << 1,
        Lives = 1 << 2
    }

    public enum RightPanelMode
    {
        Hidden = 0,
        Default = 1
    }

    public enum TopPanelMode
    {
        Hidden = 0,
        Default = 1
    }

    /// <summary>
    /// In Start, each non-null entry gets the context's metaLevel, but only when the loader's
    /// context is a match-three level.
    /// </summary>
    [SerializeField] private MetaView[] m_levelViews;
    [SerializeField] private SlidePanel m_leftPanel;
    [SerializeField] private SlidePanel m_rightPanel;
    [SerializeField] private SlidePanel m_topPanel;
    [SerializeField] private SlidePanel m_bottomPanel;
    /// <summary>
    /// Holds the three counters below, which AdjustToResourcesMode switches on and off one by one
    /// from the mode's flags.
    /// </summary>
    [SerializeField] private SlidePanel m_resourcesPanel;
    
    [Space(10),SerializeField]
    private Button m_buttonExplore;
    
    [Space(10),SerializeField]
    private Button m_buttonSettings;

    [SerializeField]
    private Button m_buttonMission;

    /// <summary>
    /// Activated only while LeftMode is Back, through AdjustToLeftMode.
    /// </summary>
    [SerializeField]
    private Button m_buttonBack;

    [SerializeField]
    private Button m_buttonMainLoop;

    [SerializeField]
    private Button m_buttonShop;
    
    [Space(10), SerializeField]
    private RectTransform m_resCoins;

    [SerializeField]
    private RectTransform m_resFlames;

    [SerializeField]
    private RectTransform m_resLives;

    /// <summary>
    /// Starts as Hidden, the enum's zero value, so assigning Hidden first is a no-op and the back
    /// button keeps whatever active state the prefab gave it.
    /// </summary>
    private LeftPanelMode m_leftPanelMode;
    /// <summary>
    /// Changing mode while the panel is shown or moving first slides it out; its OnHide handler
    /// then applies the new mode. Setting the same mode again does nothing.
    /// </summary>
    public LeftPanelMode LeftMode
    {
        get => m_leftPanelMode;
        set
        {
            if (m_leftPanelMode == value)
                return;

            m_leftPanelMode = value;

            if (m_leftPanel)
            {
                if (m_leftPanel.Visible || m_leftPanel.Animating)
                {
                    m_leftPanel.SetVisible(false, true);
                    // AdjustToLeftMode runs later from the panel's OnHide, not here.
                    return;
                }
            }

            AdjustToLeftMode();
        }
    }

    private RightPanelMode m_rightPanelMode;
    /// <summary>
    /// Follows the same pattern as LeftMode. For example, going from Default to Hidden while the
    /// panel is shown stores Hidden and slides the panel out. OnHide then runs AdjustToRightMode,
    /// which returns early, so the panel stays hidden. If the panel is already hidden and still,
    /// AdjustToRightMode runs at once.
    /// </summary>
    public RightPanelMode RightMode
    {
        get => m_rightPanelMode;
        set
        {
            if (m_rightPanelMode == value)
                return;

            m_rightPanelMode = value;

            if (m_rightPanel)
            {
                if (m_rightPanel.Visible || m_rightPanel.Animating)
                {
                    m_rightPanel.SetVisible(false, true);
                    return;
                }
            }

            AdjustToRightMode();
        }
    }

    private TopPanelMode m_topPanelMode;
    public TopPanelMode TopMode
    {
        get => m_topPanelMode;
        set
        {
            if (m_topPanelMode == value)
                return;

            m_topPanelMode = value;

            if (m_topPanel)
            {
                if (m_topPanel.Visible || m_topPanel.Animating)
                {
                    m_topPanel.SetVisible(false, true);
                    return;
                }
            }

            AdjustToTopMode();
        }
    }
    private BottomPanelMode m_bottomPanelMode;
    public BottomPanelMode BottomMode
    {
        get => m_bottomPanelMode;
        set
        {
            if (m_bottomPanelMode == value)
                return;

            m_bottomPanelMode = value;

            if (m_bottomPanel)
            {
                if (m_bottomPanel.Visible || m_bottomPanel.Animating)
                {
                    m_bottomPanel.SetVisible(false, true);
                    return;
                }
            }

            AdjustToBottomMode();
        }
    }

    private ResourcesPanelMode m_resourcesPanelMode;
    /// <summary>
    /// The comparison uses the whole flag value, so going from Coins to Coins | Lives counts as a
    /// change. The panel then slides out and back in, even though the coins counter stays on.
    /// </summary>
    public ResourcesPanelMode ResourcesMode
    {
        get => m_resourcesPanelMode;
        set
        {
            if (m_resourcesPanelMode == value)
                return;

            m_resourcesPanelMode = value;

            if (m_resourcesPanel)
            {
                if (m_resourcesPanel.Visible || m_resourcesPanel.Animating)
                {
                    m_resourcesPanel.SetVisible(false, true);
                    return;
                }
            }

            AdjustToResourcesMode();
        }
    }


    /// <summary>
    /// OnScreenChanged runs here before the OnHide handlers are attached and before the panels are
    /// forced hidden below.
    /// </summary>
    private void Start()
    {
        // Applies the current screen's config at once; a non-match-three screen leaves modes at
        // their defaults.
        var screen = CanvasScreenManager.Instance.Current as Match3CanvasScreen;
        OnScreenChanged(screen);
        
        var context = SceneLoader.Instance.Context as Match3LevelContext;
        if (context != null)
        {
            foreach (var metaView in m_levelViews)
            {
                // Null entries in the array are skipped.
                metaView?.SetObject(context.metaLevel);
            }
        }

        if (m_buttonExplore)
        {
            // Opens the explore window for the main path's current level, not for the level held
            // in the loader's context.
            m_buttonExplore.onClick.AddListener(()=> { WindowManager.Instance.OpenWindow<MetaWindow_LevelExplore>(MetaLevelPath.MainPath.CurrLevel);});
        }
        
        if (m_buttonSettings)
        {
            m_buttonSettings.onClick.AddListener(OnSettingsClick);
        }
        
        if (m_buttonMainLoop)
        {
            m_buttonMainLoop.onClick.AddListener(OnMainLoopClick);
        }
        
        m_buttonShop?.onClick.AddListener(OnShopClick);
        m_buttonMission?.onClick.AddListener(OnMissionClick);
        
        // Each panel applies its mode whenever it finishes hiding; it starts hidden with no
        // animation.
        if (m_topPanel)
        {
            m_topPanel.OnHide += AdjustToTopMode;
            m_topPanel.SetVisible(false, false);
        }

        if (m_bottomPanel)
        {
            m_bottomPanel.OnHide += AdjustToBottomMode;
            m_bottomPanel.SetVisible(false, false);
        }

        if (m_leftPanel)
        {
            m_leftPanel.OnHide += AdjustToLeftMode;
            m_leftPanel.SetVisible(false, false);
        }

        if (m_rightPanel)
        {
            m_rightPanel.OnHide += AdjustToRightMode;
            m_rightPanel.SetVisible(false, false);
        }

        if (m_resourcesPanel)
        {
            m_resourcesPanel.OnHide += AdjustToResourcesMode;
            m_resourcesPanel.SetVisible(false, false);
        }

        // Window events are subscribed only if the window manager is ready now; windows opened
        // later are missed otherwise.
        if (AM.WindowSystem.WindowManager.Initialized)
        {
            AM.WindowSystem.WindowManager.Instance.WindowOpening += OnWindowOpening;
            AM.WindowSystem.WindowManager.Instance.WindowClosing += OnWindowClosing;
        }
    }

    /// <summary>
    /// Uses the same condition as the subscription in Start, so the handlers are removed and later
    /// window events do not reach a destroyed HUD.
    /// </summary>
    private void OnDestroy()
    {
        if (AM.WindowSystem.WindowManager.Initialized)
        {
            AM.WindowSystem.WindowManager.Instance.WindowOpening -= OnWindowOpening;
            AM.WindowSystem.WindowManager.Instance.WindowClosing -= OnWindowClosing;
        }
    }

    /// <summary>
    /// Each click handler opens its window only when the window manager is initialized; a click
    /// before that does nothing.
    /// </summary>
    private void OnShopClick()
    {
        if (AM.WindowSystem.WindowManager.Initialized)
        {
            AM.WindowSystem.WindowManager.Instance.OpenWindow<MetaWindow_Shop>();
        }
    }

    private void OnMissionClick()
    {
        if (AM.WindowSystem.WindowManager.Initialized)
        {
            AM.WindowSystem.WindowManager.Instance.OpenWindow<MetaWindow_Quest>();
        }
    }

    private void OnMainLoopClick()
    {
        if (AM.WindowSystem.WindowManager.Initialized)
        {
            AM.WindowSystem.WindowManager.Instance.OpenWindow<MetaWindow_MainLoop>();
        }
    }

    private void OnSettingsClick()
    {
        if (AM.WindowSystem.WindowManager.Initialized)
        {
            AM.WindowSystem.WindowManager.Instance.OpenWindow<MetaWindow_Settings>();
        }
    }

    /// <summary>
    /// Whatever the mode, hiding is left to the LeftMode setter, which slides the panel out before
    /// OnHide calls this method.
    /// </summary>
    private void AdjustToLeftMode()
    {
        // The back button is toggled before the null-panel check, so it follows the mode even with
        // no left panel.
        m_buttonBack.SetActiveGameObject(m_leftPanelMode == LeftPanelMode.Back);
        
        if (m_leftPanelMode == LeftPanelMode.Hidden || m_leftPanel == null)
            return;

        m_leftPanel.SetVisible(true, true);
    }

    /// <summary>
    /// This method only slides the panel in. Hiding is done by the RightMode setter, which then
    /// reaches this method through OnHide.
    /// </summary>
    private void AdjustToRightMode()
    {
        if (m_rightPanelMode == RightPanelMode.Hidden || m_rightPanel == null)
            return;

        m_rightPanel.SetVisible(true, true);
    }

    private void AdjustToTopMode()
    {
        if (m_topPanelMode == TopPanelMode.Hidden || m_topPanel == null)
            return;

        m_topPanel.SetVisible(true, true);
    }
    private void AdjustToBottomMode()
    {
        if (m_bottomPanelMode == BottomPanelMode.Hidden || m_bottomPanel == null)
            return;

        m_bottomPanel.SetVisible(true, true);
    }

    /// <summary>
    /// Each counter is active when its bit is set. For Coins | Lives = 6: 6 &amp; 2 = 2 turns coins
    /// on, 6 &amp; 1 = 0 turns flames off, and 6 &amp; 4 = 4 turns lives on.
    /// </summary>
    private void AdjustToResourcesMode()
    {
        // Counters are toggled before the early return, so they are set even when the panel stays
        // hidden.
        m_resCoins.SetActiveGameObject((m_resourcesPanelMode & ResourcesPanelMode.Coins) == ResourcesPanelMode.Coins);
        m_resFlames.SetActiveGameObject((m_resourcesPanelMode & ResourcesPanelMode.Flames) == ResourcesPanelMode.Flames);
        m_resLives.SetActiveGameObject((m_resourcesPanelMode & ResourcesPanelMode.Lives) == ResourcesPanelMode.Lives);

        // None keeps the panel hidden; it is not hidden here, since the setter already slid it
        // out.
        if (m_resourcesPanelMode == ResourcesPanelMode.None || m_resourcesPanel == null)
            return;

        m_resourcesPanel.SetVisible(true, true);
    }

    /// <summary>
    /// A screen that is not a match-three screen leaves every mode as it was.
    /// </summary>
    public override void OnScreenChanged(AM.ScreenSystem.Screen screen)
    {
        base.OnScreenChanged(screen);
        
        var match3Screen = screen as Match3CanvasScreen;
        if (match3Screen != null)
        {
            UpdateView(match3Screen);
        }
    }
    
    /// <summary>
    /// A window with its own HUD config overrides the screen's; windows without one leave the HUD
    /// as it is.
    /// </summary>
    public void OnWindowOpening(Window window)
    {
        if (window == null)
            return;

        var ctx = window.GetComponent<CanvasScreenMatch3HUDConfig>();
        if (ctx == null)
        {
            return;
        }

        // Each setter decides on its own whether its panel slides out. Panels whose mode matches
        // the current one are not touched.
        TopMode = ctx.TopPanelMode;
        BottomMode = ctx.BottomPanelMode;
        LeftMode = ctx.LeftPanelMode;
        RightMode = ctx.RightPanelMode;
        ResourcesMode = ctx.ResourcesPanelMode;
    }
    
    /// <summary>
    /// Restores the config of another open window that has one, skipping the closing window; if
    /// none, falls back to the current screen's config.
    /// </summary>
    public void OnWindowClosing(Window window)
    {
        // FirstOrDefault takes the first such window in GetWindows order, whichever that is.
        var windowWithCtx = WindowManager.Instance.GetWindows().Where(t =>
        {
            // The closing window is excluded so that its own config is not applied again as it
            // goes away.
            return t != window && t.GetComponent<CanvasScreenMatch3HUDConfig>() != null;
        }).FirstOrDefault();
        
        // With several configured windows open, only the first one found sets the modes.
        if (windowWithCtx != null)
        {
            var ctx = windowWithCtx.GetComponent<CanvasScreenMatch3HUDConfig>();
            
            TopMode = ctx.TopPanelMode;
            BottomMode = ctx.BottomPanelMode;
            LeftMode = ctx.LeftPanelMode;
            RightMode = ctx.RightPanelMode;
            ResourcesMode = ctx.ResourcesPanelMode;
            return;
        }

        // If the current screen is not a match-three screen, UpdateView returns on null, and the
        // modes stay as the closing window left them.
        if (CanvasScreenManager.Initialized)
        {
            UpdateView(CanvasScreenManager.Instance.Current as Match3CanvasScreen);
        }
    }
    
    /// <summary>
    /// Copies all five modes from the screen's HUDConfig, in the same top, bottom, left, right,
    /// resources order that the window handlers use.
    /// </summary>
    public void UpdateView(Match3CanvasScreen screen)
    {
        if (screen == null)
            return;

        TopMode = screen.HUDConfig.TopPanelMode;
        BottomMode = screen.HUDConfig.BottomPanelMode;
        LeftMode = screen.HUDConfig.LeftPanelMode;
        RightMode = screen.HUDConfig.RightPanelMode;
        ResourcesMode = screen.HUDConfig.ResourcesPanelMode;
    }
}
