/*
 * A purchase window for tickets that also sends the player to their next piece of content. Before
 * opening, it shows either an explore button or a content-finished button, based on the main level
 * path and the daily challenge. Clicking explore opens the level-explore window or the daily
 * challenge window. Outside gameplay it opens that window straight away; inside gameplay it queues
 * it and switches to the meta scene with a match-3 level context. While a purchase runs, the
 * listed buttons are disabled, and they are re-enabled on success or failure.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AM;
using AM.BundleSystem;
using AM.MetaSystem;
using AM.WindowSystem;
using LandaBex;
using DG.Tweening;
using MetaModel;
using UniRx;
using Unity.Linq;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Window = AM.WindowSystem.Window;

[StaticPrefab("Assets/_Bundles/UI/UI_Commons/Prefabs/MetaWindows/MetaWindow_GetTickets.prefab")]
[StaticPrefabScene("Assets/_Scenes/MetaWindows/Events/MetaWindow_GetTickets.unity")]
public class MetaWindow_GetTickets : LandaBexPurchaseWindow
{
    #region General settings

    /// <summary>
    /// Buttons turned off when a purchase starts and turned back on when it succeeds or fails.
    /// </summary>
    [SerializeField, Space(10f)]
    private Button[] m_interactableButtons;

    #endregion

    #region Level explore settings

    [SerializeField]
    private Button m_levelExploreButton;

    [SerializeField]
    private Button m_contentFinishedButton;

    #endregion

    #region Glow animation settings

    [Header("Glow animation setup")]
    [SerializeField] private float m_speed = 3f;
    /// <summary>
    /// Extra start delay added per glow animator, in the order they are found.
    /// </summary>
    [SerializeField] private float m_delay = .5f;
    [SerializeField] private float m_interval = 5f;

    #endregion

    #region Public decalarations

    public override IEnumerator WindowBeforeOpen()
    {
        var mainPath = MetaLevelPath.MainPath;
        var factory = MetaDailyChallengeManager.EarlyInstance.Object;
        
        // If either the path or the challenge manager is missing, both buttons keep their current
        // active state.
        if (mainPath != null && factory != null)
        {
            // The two conditions are exact opposites, so exactly one button is shown. For example,
            // a finished path with an inactive challenge shows only the content-finished button.
            m_levelExploreButton.SetActiveGameObject(!mainPath.IsFinished || factory.Active);
            m_contentFinishedButton.SetActiveGameObject(mainPath.IsFinished && !factory.Active);
        }
        
        return base.WindowBeforeOpen();
    }

    public override void OnWindowOpened()
    {
        base.OnWindowOpened();

        // Each button is optional and gets its listener only when assigned.
        if (m_levelExploreButton != null)
            m_levelExploreButton.onClick.AddListener(OnExploreClick);

        if (m_contentFinishedButton != null)
            m_contentFinishedButton.onClick.AddListener(OnContentFinishedClick);

        PlayGlowAnimation();
    }

    #endregion

    #region Unity engine events

    private void OnExploreClick()
    {
        bool inGameplay = SceneLoader.EarlyInstance.InGameplay;
        // Outside gameplay, every window is closed first, so the target window opens on its own.
        if (!inGameplay)
        {
            WindowManager.Instance.CloseAllWindows();
        }

        var factory = MetaDailyChallengeManager.EarlyInstance.Object;
        var path = MetaLevelPath.MainPath;
        if (path != null)
        {
            var path1 = path;
            // An unfinished path takes priority over the daily challenge. If the path is finished
            // and the challenge is not active, no window is opened here.
            if (!path1.IsFinished)
            {
                // In gameplay the window is queued instead of opened, because the scene switch
                // below comes first.
                if (inGameplay)
                {
                    WindowQueueManager.Instance.Add<MetaWindow_LevelExplore>(path1.CurrLevel);
                }
                else
                {
                    WindowManager.Instance.OpenWindow<MetaWindow_LevelExplore>(path1.CurrLevel);
                }
            }
            else if (factory != null && factory.Active)
            {
                MetaMatch3Level taskLevel = factory.GetNextChallengeLevel();
                if (inGameplay)
                {
                    WindowQueueManager.Instance.Add<MetaWindow_DailyChallenge>(taskLevel);
                }
                else
                {
                    WindowManager.Instance.OpenWindow<MetaWindow_DailyChallenge>(taskLevel);
                }
            }
        }

        // The scene switch happens even when no window was queued.
        if (inGameplay)
        {
            SceneLoader.EarlyInstance.SwitchToMeta(SceneLoader.Priority.Default, context: GetLevelContext());
        }
    }
    
    private void OnContentFinishedClick()
    {
        WindowManager.Instance.OpenWindow<MetaWindow_ContentFinishedInformation>();
    }

    /// <summary>
    /// Returns the list of products for current window.
    /// </summary>
    protected override List<MetaProduct> GetProducts()
    {
        // Products come from every MetaProductPurchaseView below this window in the hierarchy, in
        // traversal order, not from a fixed list.
        var views = gameObject.Descendants().OfComponent<MetaProductPurchaseView>();
        var products = views.Select(view => view.GetObject());
        return products.ToList();
    }

    protected override void OnPurchasePerformed(MetaProduct product)
    {
        base.OnPurchasePerformed(product);
        
        foreach (var button in m_interactableButtons)
        {
            button.SetInteractable(false);
        }
    }
    
    protected override void OnPurchaseSucceeded(MetaProduct product)
    {
        base.OnPurchaseSucceeded(product);
        
        foreach (var button in m_interactableButtons)
        {
            button.SetInteractable(true);
        }
    }

    protected override void OnPurchaseFailed(PurchaseMessage result)
    {
        base.OnPurchaseFailed(result);
        
        foreach (var button in m_interactableButtons)
        {
            button.SetInteractable(true);
        }
    }
    
    private void PlayGlowAnimation()
    {
        float totalDelay = 0f;
        
        // Each animator starts later than the one before it. With m_delay 0.5 and three animators,
        // the delays are 0, 0.5 and 1.0.
        foreach (AlphaMaskAnimator animator in GetComponentsInChildren<AlphaMaskAnimator>())
        {
            animator.Delay = totalDelay;
            animator.Speed = m_speed;
            animator.Interval = m_interval;
            animator.StartAnimationWithDelay();

            totalDelay += m_delay;
        }
    }

    private Match3LevelContext GetLevelContext()
    {
        var windows = WindowManager.Instance.GetWindows();
        Match3LevelContext context = null;

        // The first open window whose context is a Match3LevelContext is reused as it is.
        foreach (var window in windows)
        {
            if (window.context is Match3LevelContext aContext)
            {
                context = aContext;
                break;
            }
        }

        if (context == null)
        {
            // The fallback builds a context from the current level of the main path, with
            // movesUsed taken as total moves minus moves left. For example, 30 total moves and 12
            // left give 18. If there is no path or level, null is returned.
            var level = MetaLevelPath.MainPath?.CurrLevel;
            if (level != null)
            context = new Match3LevelContext
            {
                metaLevel = level,
                movesUsed = level.MovesCount - level.MovesLeft,
                seed = SeedController.GetSeed(level)
            };
        }

        return context;
    }

    #endregion
}
