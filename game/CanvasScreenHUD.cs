/*
 * Drives a shared HUD of five sliding panels (left, right, top and bottom, plus resources) from
 * CanvasScreenHUDConfig components on the current screen or on open windows. Each panel has a mode
 * property. Its setter stores the mode and, if the panel is showing or animating, hides it. The
 * OnHide handler wired in Start then calls the matching AdjustTo method, which shows the panel
 * again only for a non-zero mode. Screen changes and window opening and closing all feed a config
 * into these setters. Two exclamation marks are recomputed from meta model queries when watched
 * properties change or a window opens.
 */
using AM;
using AM.MetaSystem;
using AM.ScreenSystem;
using AM.WindowSystem;
using DG.Tweening;
using LandaBex;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Utils;

using Object = UnityEngine.Object;

[StaticPrefab("Assets/_Bundles/UI/UI_Commons/Prefabs/MetaScreens/Screen_HUD.prefab")]
[StaticPrefabScene("Assets/_Scenes/MetaScreens/Screen_HUD.unity")]
public class CanvasScreenHUD : ScreenHUD
{
    /// <summary>
    /// Bit flags, so one value can enable any mix of the three resource counters; None (0) keeps
    /// the resources panel hidden.
    /// </summary>
    [Flags]
    public enum ResourcesPanelMode
    {
        None = 0,
        Flames = 1 << 0,
        Coins = 1 << 1,
        Lives = 1 << 2,
    }
    
    /// <summary>
    /// In each panel mode enum Hidden is 0, which the AdjustTo methods test with != 0 to decide
    /// whether to show the panel.
    /// </summary>
    public enum LeftPanelMode
    {
        Hidden,
        Default,
        Back
    }

    public enum RightPanelMode
    {
        Hidden,
        Default,
    }

    public enum TopPanelMode
    {
        Hidden,
        Default,
    }
    
    public enum BottomPanelMode
    {
        Hidden,
        Default,
    }

    /// <summary>
    /// Every panel is null-checked before use, so any of them may be left unassigned in the prefab.
    /// </summary>
    [SerializeField]
    private SlidePanel m_leftPanel;
    
    [SerializeField]
    private SlidePanel m_rightPanel;

    [SerializeField]
    private SlidePanel m_topPanel;
    
    [SerializeField]
    private SlidePanel m_bottomPanel;
    
    [SerializeField]
    private SlidePanel m_resourcesPanel;

    [Space(10f)] 
    [SerializeField]
    private Button m_buttonExplore;
    
    [Space(10f)] 
    [SerializeField]
    private Button m_buttonSettings;

    [SerializeField]
    private Button m_buttonMission;

    /// <summary>
    /// Toggled by UpdateMissionExclamationMark.
    /// </summary>
    [SerializeField]
    private GameObject m_missionExclamationMark;

    [SerializeField]
    private Button m_buttonDragons;

    /// <summary>
    /// Toggled by UpdateDragonsExclamationMark.
    /// </summary>
    [SerializeField]
    private GameObject m_dragonsExclamationMark;

    /// <summary>
    /// Active only while the left panel is in Back mode; see AdjustToLeftMode.
    /// </summary>
    [SerializeField]
    private Button m_buttonBack;
    
    [SerializeField]
    private Button m_buttonMainLoop;

    [SerializeField]
    private Button m_buttonShop;

    /// <summary>
    /// These three counter objects are switched on or off one by one by AdjustToResourcesMode, from
    /// the resources flags.
    /// </summary>
    [Space(10f)] 
    [SerializeField]
    private RectTransform m_resCoins;

    [SerializeField]
    private RectTransform m_resFlames;

    [SerializeField]
    private RectTransform m_resLives;
    
    /// <summary>
    /// Starts at 0 (Hidden), so assigning Hidden first is skipped by the equality check in the
    /// setter.
    /// </summary>
    private LeftPanelMode m_leftPanelMode = 0;

    public LeftPanelMode LeftMode
    {
        set
        {
            // Assigning the current mode does nothing, so repeated UpdateView calls with the same
            // config leave a visible panel untouched.
            if (m_leftPanelMode == value)
                return;
            
            m_leftPanelMode = value;

            // A panel that is showing or mid-animation is hidden first, and the OnHide handler
            // registered in Start then runs AdjustToLeftMode, so the new mode applies after the
            // hide. A panel that is absent or already hidden is adjusted at once.
            if ((m_leftPanel ? m_leftPanel.Visible || m_leftPanel.Animating : false))
                m_leftPanel.SetVisible(false, true);
            else
                AdjustToLeftMode();
        }
        
        get { return m_leftPanelMode; }
    }
    
    private RightPanelMode m_rightPanelMode = 0;

    public RightPanelMode RightMode
    {
        set
        {
            if (m_rightPanelMode == value)
                return;
            
            m_rightPanelMode = value;
            
            // Same hide-then-adjust sequence as LeftMode, through the right panel's OnHide
            // handler.
            if ((m_rightPanel ? m_rightPanel.Visible || m_rightPanel.Animating : false))
                m_rightPanel.SetVisible(false, true);
            else
                AdjustToRightMode();
        }
        
        get { return m_rightPanelMode; }
    }
    
    private TopPanelMode m_topPanelMode = 0;

    public TopPanelMode TopMode
    {
        set
        {
            if (m_topPanelMode == value)
                return;
            
            m_topPanelMode = value;
            
            // Same hide-then-adjust sequence, through the top panel's OnHide handler.
            if ((m_topPanel ? m_topPanel.Visible || m_topPanel.Animating : false))
                m_topPanel.SetVisible(false, true);
            else 
                AdjustToTopMode();
        }
        
        get { return m_topPanelMode; }
    }
    
    private BottomPanelMode m_bottomPanelMode = 0;

    public BottomPanelMode BottomMode
    {
        set
        {
            if (m_bottomPanelMode == value)
                return;
            
            m_bottomPanelMode = value;
            
            // Same hide-then-adjust sequence, through the bottom panel's OnHide handler.
            if ((m_bottomPanel ? m_bottomPanel.Visible || m_bottomPanel.Animating : false))
                m_bottomPanel.SetVisible(false, true);
            else
                AdjustToBottomMode();
        }
        
        get { return m_bottomPanelMode; }
    }
    
    private ResourcesPanelMode m_resourcesPanelMode = 0;

    public ResourcesPanelMode ResourcesMode
    {
        set
        {
            if (m_resourcesPanelMode == value)
                return;
            
            m_resourcesPanelMode = value;
            
            // The counters are toggled only inside AdjustToResourcesMode, so a visible panel is
            // hidden before any counter changes.
            if ((m_resourcesPanel ? m_resourcesPanel.Visible || m_resourcesPanel.Animating : false))
                m_resourcesPanel.SetVisible(false, true);
            else
                AdjustToResourcesMode();
        }
        
        get { return m_resourcesPanelMode; }
    }
    
    /// <summary>
    /// Runs as a coroutine. Buttons, panel handlers and meta dependencies are set up at once, but
    /// window events are subscribed only after WindowManager finishes initializing. Windows that
    /// open or close before that point do not reach this HUD.
    /// </summary>
    private IEnumerator Start()
    {
        // The explore window gets the main path's current level, read when clicked. Unlike the
        // other buttons, this handler checks neither loading state nor WindowManager
        // initialization.
        if (m_buttonExplore)
            m_buttonExplore.onClick.AddListener(() =>
                WindowManager.Instance.OpenWindow<MetaWindow_LevelExplore>(MetaLevelPath.MainPath.CurrLevel));
        
        if (m_buttonSettings)
            m_buttonSettings.onClick.AddListener(OnSettingsClick);

        if (m_buttonMainLoop)
            m_buttonMainLoop.onClick.AddListener(OnMainLoopClick);

        m_buttonShop?.onClick.AddListener(OnShopClick);
        m_buttonMission?.onClick.AddListener(OnMissionClick);
        m_buttonDragons?.onClick.AddListener(OnDragonsClick);      

        // Each OnHide handler is attached before the initial SetVisible(false, false), so every
        // later hide routes back to the matching AdjustTo method.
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

        // The mission mark is recomputed when lottery attempts, lottery lock, crystal ball state
        // or quest state change. These registrations must match the removals in OnDestroy one for
        // one.
        MetaDispatcher.AddTypePropertyDependency(typeof(MetaLotteryConfiguration), MetaProperties.DailyAttempts,
            UpdateMissionExclamationMark);
        
        MetaDispatcher.AddTypePropertyDependency(typeof(MetaLotteryConfiguration), MetaProperties.Locked,
            UpdateMissionExclamationMark);

        MetaDispatcher.AddTypePropertyDependency(typeof(MetaCrystalBallAd), MetaProperties.CrystalBallState, 
            UpdateMissionExclamationMark);
        
        MetaDispatcher.AddTypePropertyDependency(typeof(MetaModel.MetaQuest), MetaProperties.QuestState, 
            UpdateMissionExclamationMark);

        MetaDispatcher.AddTypePropertyDependency(typeof(MetaModel.MetaNPC), MetaProperties.MyCollectionState,
            UpdateDragonsExclamationMark);        
        
        MetaDispatcher.AddTypePropertyDependency(typeof(MetaModel.MetaNPCSkin), MetaProperties.MyCollectionState,
            UpdateDragonsExclamationMark);

        // Evaluate both marks once now, so they reflect the current state before any change is
        // dispatched.
        UpdateDragonsExclamationMark();
        UpdateMissionExclamationMark();

        yield return WindowManager.WaitUntilInitialized();
        WindowManager.Instance.WindowOpening += OnWindowOpening;
        WindowManager.Instance.WindowClosing += OnWindowClosing;
    }
    
    /// <summary>
    /// Clicks are ignored while the scene loader is loading, and the window opens only once
    /// WindowManager is initialized. The shop, mission, main loop and settings handlers follow the
    /// same pattern.
    /// </summary>
    private void OnDragonsClick()
    {
        if (SceneLoader.Instantiated && SceneLoader.EarlyInstance.IsLoading)
            return;

        if (WindowManager.Initialized)
        {
            WindowManager.Instance.OpenWindow<MetaWindow_DragonsCollection>();
        }
    }
    
    private void OnShopClick()
    {
        if (SceneLoader.Instantiated && SceneLoader.EarlyInstance.IsLoading)
            return;

        if (WindowManager.Initialized)
        {
            WindowManager.Instance.OpenWindow<MetaWindow_Shop>();
        }
    }
    
    private void OnMissionClick()
    {
        if (SceneLoader.Instantiated && SceneLoader.EarlyInstance.IsLoading)
            return;

        if (WindowManager.Initialized)
        {
            WindowManager.Instance.OpenWindow<MetaWindow_Quest>();
        }
    }

    private void OnMainLoopClick()
    {
        if (SceneLoader.Instantiated && SceneLoader.EarlyInstance.IsLoading)
            return;

        if (WindowManager.Initialized)
        {
            WindowManager.Instance.OpenWindow<MetaWindow_MainLoop>();
        }
    }
    
    private void OnSettingsClick()
    {
        if (SceneLoader.Instantiated && SceneLoader.EarlyInstance.IsLoading)
            return;

        if (WindowManager.Initialized)
        {
            WindowManager.Instance.OpenWindow<MetaWindow_Settings>();
        }
    }

    /// <summary>
    /// The Back button is set before the panel is shown. Back mode activates the button and shows
    /// the panel. Default deactivates the button and shows the panel. Hidden deactivates the button
    /// and leaves the panel hidden.
    /// </summary>
    void AdjustToLeftMode()
    {
        if (m_buttonBack)
            m_buttonBack.gameObject.SetActive(m_leftPanelMode == LeftPanelMode.Back);

        if (m_leftPanelMode != 0 && m_leftPanel)
            m_leftPanel.SetVisible(true, true);
    }

    void AdjustToRightMode()
    {
        if (m_rightPanelMode != 0 && m_rightPanel)
            m_rightPanel.SetVisible(true, true);
    }
    
    void AdjustToTopMode()
    {
        if (m_topPanelMode != 0 && m_topPanel)
            m_topPanel.SetVisible(true, true);
    }
    
    void AdjustToBottomMode()
    {
        if (m_bottomPanelMode != 0 && m_bottomPanel)
            m_bottomPanel.SetVisible(true, true);
    }

    /// <summary>
    /// Each counter is tested against its own bit. For example, mode Flames|Coins = 3 gives 3 &amp;
    /// Coins(2) = 2, so coins are on, and 3 &amp; Lives(4) = 0, so lives are off.
    /// </summary>
    private void AdjustToResourcesMode()
    {
        Utils.Helpers.SetActiveGameObject(m_resCoins, (m_resourcesPanelMode & ResourcesPanelMode.Coins) ==
                                                      ResourcesPanelMode.Coins);
        Utils.Helpers.SetActiveGameObject(m_resFlames, (m_resourcesPanelMode & ResourcesPanelMode.Flames) ==
                                                       ResourcesPanelMode.Flames);
        Utils.Helpers.SetActiveGameObject(m_resLives, (m_resourcesPanelMode & ResourcesPanelMode.Lives) ==
                                                      ResourcesPanelMode.Lives);

        // With no flag set, the counters are all off and the panel stays hidden.
        if (m_resourcesPanelMode != 0 && m_resourcesPanel)
            m_resourcesPanel.SetVisible(true, true);
    }

    /// <summary>
    /// Only CanvasScreen subclasses carry a HUD config; other screen types leave the HUD layout as
    /// it is.
    /// </summary>
    public override void OnScreenChanged(AM.ScreenSystem.Screen screen)
    {
        base.OnScreenChanged(screen);

        CanvasScreen canvasScreen = screen as CanvasScreen;
        if (canvasScreen != null)
        {
            UpdateView(canvasScreen);
        }
    }

    /// <summary>
    /// Both marks are refreshed on every window opening, even for a null window or one without a
    /// HUD config. A window with a config overrides all five modes; a window without one leaves the
    /// current layout.
    /// </summary>
    public void OnWindowOpening(Window window)
    {
        UpdateMissionExclamationMark();
        UpdateDragonsExclamationMark();
        
        if (window == null)
            return;
        
        CanvasScreenHUDConfig canvasScreenHUDConfig = window.GetComponent<CanvasScreenHUDConfig>();

        if (canvasScreenHUDConfig == null)
            return;
        
        // Applied top, bottom, left, right, then resources; each setter starts its own panel's
        // hide independently.
        TopMode = canvasScreenHUDConfig.TopPanelMode;
        BottomMode = canvasScreenHUDConfig.BottomPanelMode;
        LeftMode = canvasScreenHUDConfig.LeftPanelMode;
        RightMode = canvasScreenHUDConfig.RightPanelMode;
        ResourcesMode = canvasScreenHUDConfig.ResourcesPanelMode;
    }

    /// <summary>
    /// Unregisters the six dependencies added in Start. Window events are removed only when
    /// WindowManager is initialized, the same condition Start waits for before subscribing them.
    /// </summary>
    private void OnDestroy()
    {
        MetaDispatcher.RemTypePropertyDependency(typeof(MetaLotteryConfiguration), MetaProperties.DailyAttempts, 
            UpdateMissionExclamationMark);
        
        MetaDispatcher.RemTypePropertyDependency(typeof(MetaLotteryConfiguration), MetaProperties.Locked, 
            UpdateMissionExclamationMark);
        
        MetaDispatcher.RemTypePropertyDependency(typeof(MetaCrystalBallAd), MetaProperties.CrystalBallState, 
            UpdateMissionExclamationMark);
        
        MetaDispatcher.RemTypePropertyDependency(typeof(MetaModel.MetaQuest), MetaProperties.QuestState, 
            UpdateMissionExclamationMark);

        MetaDispatcher.RemTypePropertyDependency(typeof(MetaModel.MetaNPC), MetaProperties.MyCollectionState,
            UpdateDragonsExclamationMark);        
        
        MetaDispatcher.RemTypePropertyDependency(typeof(MetaModel.MetaNPCSkin), MetaProperties.MyCollectionState,
            UpdateDragonsExclamationMark);

        if (WindowManager.Initialized)
        {
            WindowManager.Instance.WindowOpening -= OnWindowOpening;
            WindowManager.Instance.WindowClosing -= OnWindowClosing;
        }
    }

    /// <summary>
    /// Applies the config of the first open window, other than the one closing, that has a HUD
    /// config. The order of GetWindows(true) decides which window wins when several qualify. With
    /// none left, the HUD falls back to the current screen's config.
    /// </summary>
    public void OnWindowClosing(Window window)
    {
        Window openedCsWindow = WindowManager.Instance
            .GetWindows(true)
            .FirstOrDefault(t => t != window && 
                                 t.GetComponent<CanvasScreenHUDConfig>() != null );

        if (openedCsWindow != null)
        {
            CanvasScreenHUDConfig config = (openedCsWindow as Window).GetComponent<CanvasScreenHUDConfig>();
            
            TopMode = config.TopPanelMode;
            BottomMode = config.BottomPanelMode;
            LeftMode = config.LeftPanelMode;
            RightMode = config.RightPanelMode;
            ResourcesMode = config.ResourcesPanelMode;
        }
        else
        {
            ResetToDefault();
        }
    }

    /// <summary>
    /// Does nothing when the screen manager is not initialized or its current screen is not a
    /// CanvasScreen, since UpdateView ignores null.
    /// </summary>
    public void ResetToDefault()
    {
        if(SceneSingleton<CanvasScreenManager>.Initialized)
            UpdateView(SceneSingleton<CanvasScreenManager>.Instance.Current as CanvasScreen);
    }

    public void UpdateView(CanvasScreen screen)
    {
        if (screen == null)
            return;
        
        UpdateView(screen.HUDConfig);
    }

    /// <summary>
    /// Unity's bool test also rejects a destroyed config component.
    /// </summary>
    public void UpdateView(CanvasScreenHUDConfig hudConfig)
    {
        if (!hudConfig)
            return;
        
        TopMode = hudConfig.TopPanelMode;
        BottomMode = hudConfig.BottomPanelMode;
        LeftMode = hudConfig.LeftPanelMode;
        RightMode = hudConfig.RightPanelMode;
        ResourcesMode = hudConfig.ResourcesPanelMode;
    }

    /// <summary>
    /// Shown when a quest is in the Done state, a crystal ball ad is available, or a lottery is
    /// unlocked with daily attempts left. The || chain stops at the first query that finds a match.
    /// </summary>
    void UpdateMissionExclamationMark()
    {
        Helpers.SetActive(m_missionExclamationMark, 
            (from metaModel in MetaManager.Instance.FindObjects<MetaModel.MetaQuest>()
             where metaModel.State == MetaModel.MetaQuest.QuestState.Done  
             select true).Any() 
            ||  (from metaModel in MetaManager.Instance.FindObjects<MetaCrystalBallAd>() 
                    where metaModel.IsAvailable
                    select true).Any() 
            ||  (from metaModel in MetaManager.Instance.FindObjects<MetaLotteryConfiguration>() 
                    where !metaModel.Locked && !metaModel.AreDailyAttemptsUsed()
                    select true).Any());
    }

    /// <summary>
    /// Shown when an unlocked dragon is Collected, or has an unlocked skin in CollectedNotSeen
    /// state; locked dragons never count.
    /// </summary>
    void UpdateDragonsExclamationMark()
    {
        Helpers.SetActive(m_dragonsExclamationMark, 
            (from metaModel in MetaManager.Instance.FindObjects<MetaModel.MetaNPCDragon>()
                where  metaModel.Locked == false 
                       && (metaModel.MyCollectionState == MetaModel.CollectionState.Collected
                           || metaModel.Skins.Any(x => x.Locked == false && x.MyCollectionState == MetaModel.CollectionState.CollectedNotSeen))
                select true).Any());
    }

    /// <summary>
    /// Uses WindowManager.EarlyInstance, with no initialization check.
    /// </summary>
    public void OpenContentFinishedWindow()
    {
        WindowManager.EarlyInstance.OpenWindow<MetaWindow_ContentFinishedInformation>();
    }

    /// <summary>
    /// Sets every mode to its zero value. Visible panels hide, their OnHide handlers find mode 0
    /// and leave them hidden, and all three resource counters are switched off.
    /// </summary>
    public void HideAll()
    {
        TopMode = TopPanelMode.Hidden;
        BottomMode = BottomPanelMode.Hidden;
        LeftMode = LeftPanelMode.Hidden;
        RightMode = RightPanelMode.Hidden;
        ResourcesMode = ResourcesPanelMode.None;
    }
}
