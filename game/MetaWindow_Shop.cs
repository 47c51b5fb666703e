/*
 * Runs the shop window. It loads the in-app products by priority, splits them into single-item
 * coin packs and multi-item bundles, and fills three containers (coins, bundles and an active
 * special offer) through the Refresh methods. Before opening, the containers get a short preview.
 * ExpandOffers then hides and clears them, sets m_isExpanded and refills them in full, and every
 * Refresh method reads that flag. Purchase messages lock the purchase buttons during a purchase
 * and drop one-time products once bought. DOTween sequences stagger each item's show and hide, and
 * arrow buttons plus a scroll listener drive the horizontal scroll view.
 */
using AM;
using AM.LocaleSystem;
using AM.MetaSystem;
using AM.WindowSystem;
using DG.Tweening;
using MetaModel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UniRx;
using Unity.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Utils;

[StaticPrefab("Assets/_Bundles/UI/UI_Commons/Prefabs/MetaWindows/Purchases/MetaWindow_Shop.prefab")]
[StaticPrefabScene("Assets/_Scenes/MetaWindows/Purchases/MetaWindow_Shop.unity")]
public partial class MetaWindow_Shop : LandaBexPurchaseWindow
{
    /// <summary>
    /// Set on every open: false only when the context asks for coins as its resource, true
    /// otherwise, including when there is no context.
    /// </summary>
    public static bool OpenedByUser;
    public ShopWindowContext GetContext() => context as ShopWindowContext;
    
    [Header("Shop properties")]
    [SerializeField] private int m_coinsPreviewCount = 3;
    /// <summary>
    /// Same cap for bundles in preview, applied only when no active special offer takes their
    /// place.
    /// </summary>
    [SerializeField] private int m_bundlesPreviewCount = 2;

    [Header("Animation")]
    [SerializeField] private float m_showAnimInterval = 0.1f;
    [SerializeField] private float m_singleItemAnimDuration = 0.2f;
    [SerializeField] private Ease m_ease = Ease.OutBack;
    /// <summary>
    /// Hide timings are the show timings divided by this; with the defaults each item shrinks in
    /// about 0.067 s and items start about 0.033 s apart.
    /// </summary>
    [SerializeField] private float m_hideAnimDurationDivider = 3.0f;

    [Header("Scroll Animation setup")]
    [SerializeField] private float m_scrollDuration = 0.8f;
    [SerializeField] private float m_scrollByArrowDuration = 0.4f;
    [SerializeField] private Ease m_scrollEase = Ease.Linear;
    /// <summary>
    /// Distance in normalized scroll position from each end within which that end's arrow is
    /// hidden.
    /// </summary>
    [SerializeField, Range(0.0f, 0.5f)] private float m_scrollArrowsHideOffset = 0.1f;

    [Header("Glow animation setup")]
    [SerializeField] private float m_speed = 3.0f;
    /// <summary>
    /// Step added between consecutive glow start delays; coin glows advance it only every second
    /// item.
    /// </summary>
    [SerializeField] private float m_delay = 0.5f;
    [SerializeField] private float m_interval = 5.0f;

    [Header("No internet connection window")]
    [SerializeField] private LocaleString m_noInternetInfoText;
    [SerializeField] private LocaleString m_noInternetButtonText;

    [Header("ScrollView elements")]
    [SerializeField] private RectTransform m_scrollContent;            
    [SerializeField] private ScrollRect m_scrollRect;    
    [SerializeField] private Image m_leftScrollArrow;
    [SerializeField] private Image m_rightScrollArrow;

    [Header("Arrow buttons")]
    [SerializeField] private Button m_leftArrowButton;
    [SerializeField] private Button m_rightArrowButton;

    [Header("MetaContainers")]
    [SerializeField] private MetaContainer m_metaCoinsContainer;
    [SerializeField] private MetaContainer m_metaBundlesContainer;
    [SerializeField] private MetaContainer m_metaOfferContainer;

    [SerializeField] private Button m_moreOffersButton;
    
    /// <summary>
    /// Locked while a purchase is in the Performed state and unlocked on any other purchase state.
    /// </summary>
    [SerializeField] private Button[] m_purchaseDisableButtons;
    /// <summary>
    /// Wait before the auto-scroll tween starts.
    /// </summary>
    [SerializeField] private float m_scrollDelay;

    /// <summary>
    /// Products with exactly one content entry, in descending priority; null when there are none,
    /// which makes the coin refresh do nothing.
    /// </summary>
    IEnumerable<MetaIAPProduct> m_iapCoinsProducts;
    /// <summary>
    /// Products with any other content count, in the same order; null when there are none.
    /// </summary>
    IEnumerable<MetaIAPProduct> m_iapBundlesProducts;
    /// <summary>
    /// False while the preview is shown; set by ExpandOffers and read by every Refresh method and
    /// by the show animation.
    /// </summary>
    bool m_isExpanded = false;
    bool m_focusOnFreeLoot = false;
    /// <summary>
    /// First active special offer found when the window opens; set back to null once one of its
    /// products is bought.
    /// </summary>
    MetaShopSpecialOffer m_shopSpecialOffer;

    public override IEnumerator WindowBeforeOpen()
    {
        yield return base.WindowBeforeOpen();
        yield return Singleton<MetaManager>.WaitUntilInitialized();
        // Only the first active offer is used; any others are ignored.
        m_shopSpecialOffer = Singleton<MetaManager>.Instance.FindObjects<MetaShopSpecialOffer>().FirstOrDefault(o => o.IsActive());

        // GroupBy keeps the priority order inside each group; the key is true for products with a
        // single content entry.
        var iapProducts = GetBundlesAndCoinsIAPProducts().GroupBy(prod => prod.Content.Count() == 1).ToList();
        m_iapCoinsProducts = iapProducts.FirstOrDefault(group => group.Key);
        m_iapBundlesProducts = iapProducts.FirstOrDefault(group => !group.Key);

        // Everything starts hidden; PlayShowAnimation decides which containers to show.
        Helpers.SetActiveGameObject(m_metaCoinsContainer, false);
        Helpers.SetActiveGameObject(m_metaBundlesContainer, false);
        Helpers.SetActiveGameObject(m_metaOfferContainer, false);
        Helpers.SetActiveGameObject(m_leftScrollArrow, false);
        Helpers.SetActiveGameObject(m_rightScrollArrow, false);

        // First fill, in preview form because m_isExpanded is still false here.
        AcquireIAPs();

        var context = GetContext();
        OpenedByUser = context == null || context.Resource == null || context.Resource.Type != MetaResourceType.Coins;

        // Runs alongside the rest of the open; it hides what AcquireIAPs just filled, clears the
        // containers, fills them again expanded and shows the expanded layout a frame later.
        StartCoroutine(ExpandOffers());
        // Both subscriptions end with this component through AddTo.
        ObservePurchaseAction();

        MetaPreferences.Instance.ShopOpenCounter ++;

        // The no-connection notice opens on top and does not stop the shop from opening.
        if (!Singleton<InternetManager>.Instance.IsConnected())
        {
            Singleton<WindowManager>.Instance.OpenWindow<MetaWindow_SimpleInformation>(new SimpleInformationWindowContext(m_noInternetInfoText, m_noInternetButtonText));
        }
    }

    public override IEnumerator WindowOpeningAnim()
    {
        var context = GetContext();
        // In this case the window opens with no item animation of its own; the show and glow come
        // from ExpandOffers after it refills.
        if (m_focusOnFreeLoot || (context != null && context.ExpandOffers))
        {
            return base.WindowOpeningAnim();
        }
        this.PlayShowAnimation();
        this.PlayGlowAnimation(); 
        return base.WindowOpeningAnim();
    }
    
    private void ObservePurchaseAction()
    {
        // Removes a bought one-time product from whichever container shows it.
        Singleton<ProductsController>.Instance.OnPurchaseAsObservable()
            .Where(msg => msg.State == PurchaseMessage.PurchaseState.Succeeded)
            .Where(msg => msg.Product.AvailableOnlyOnce)
            .Subscribe(msg => HandleOneTimeOfferPurchase(msg.Product))
            .AddTo(this);

        // Every purchase message sets the buttons: locked while Performed, unlocked for success
        // and every other state.
        Singleton<ProductsController>.Instance.OnPurchaseAsObservable().Subscribe(msg =>
        {
            if (msg.State != PurchaseMessage.PurchaseState.Performed)
            {
                SetButtonsInteractable(true);
            }
            else
            {
                SetButtonsInteractable(false);
            }
        }).AddTo(this);        
    }

    IEnumerator ExpandOffers()
    {
        // The more-offers button is removed for good, because from here on the layout stays
        // expanded.
        Destroy(m_moreOffersButton.gameObject);
        var hideSequence = PlayHideAnimation();
        // When there is no sequence because a container is unassigned, the coroutine waits one
        // frame instead.
        yield return hideSequence != null ? hideSequence.WaitForCompletion() : null;
        // Containers are cleared before the flag flips, so the full refill doesn't land on top of
        // the preview items.
        ReleaseContainers();
        m_isExpanded = true;
        AcquireIAPs();
        // A pivot x of 0 anchors the content at its left edge, so the wider content grows to the
        // right.
        Vector2 pivot = m_scrollContent.pivot;
        pivot.x = 0.0f;
        m_scrollContent.pivot = pivot;

        if (m_metaBundlesContainer != null)
        {
            // Only the first producer is considered, and only when its conditions are met.
            var producer = Singleton<ProducersController>.Instance.Producers.FirstOrDefault();
            if (producer != null && producer.ConditionsSatisfied)
            {
                m_metaBundlesContainer.Add(producer);
            }
        }

        // Arrows are set up after refilling, so their first refresh reads the new scroll position.
        InitScrollArrows();
        // One frame lets layout place the new items before they are scaled and faded in.
        yield return Observable.NextFrame();
        this.PlayShowAnimation();
        this.PlayGlowAnimation();
    }

    private void HandleOneTimeOfferPurchase(MetaProduct product)
    {
        // Containers are searched in order by matching the product against their views; the first
        // match wins, so a product found among the bundles is never looked up in the coins.
        if (m_metaBundlesContainer.gameObject.Children().OfComponent<MetaIAPProductPurchaseView>().FirstOrDefault(view => view.GetObject() == product) != null)
        {
            m_metaBundlesContainer.Remove(product);
            RefreshBundleContainer();
        }
        else if (m_metaCoinsContainer.gameObject.Children().OfComponent<MetaIAPProductPurchaseView>().FirstOrDefault(view => view.GetObject() == product) != null)
        {
            m_metaCoinsContainer.Remove(product);
            RefreshCoinsContainer();
        }
        else if (m_shopSpecialOffer != null && m_shopSpecialOffer.IAPProducts.Contains(product))
        {
            // Dropping the offer after any of its products is bought removes it from GetProducts
            // and from the show animation's layout choice.
            m_shopSpecialOffer = null;
            m_metaOfferContainer.Clear();
            // In preview the bundles were held back by the offer; now that it is gone they are
            // shown and filled in its place.
            if (!m_isExpanded)
            {
                Helpers.SetActive(m_metaBundlesContainer.gameObject, true);
                RefreshBundleContainer();
            }
        }
    }

    private List<MetaIAPProduct> GetBundlesAndCoinsIAPProducts()
    {
        // Sorted by descending priority; ToList gives GetProducts a list it can extend.
        return Singleton<MetaManager>.Instance.FindObjects<MetaIAPProduct>().OrderByDescending(prod => prod.Priority).ToList();
    }

    protected override List<MetaProduct> GetProducts()
    {
        // Bundles and coins come first, then the special offer's products when there is an offer.
        var products = GetBundlesAndCoinsIAPProducts();
        if (m_shopSpecialOffer != null)
        {
            products.AddRange(m_shopSpecialOffer.IAPProducts);
        }
        // Copied into a new List<MetaProduct>, because a List<MetaIAPProduct> cannot be returned
        // as that type directly.
        return new List<MetaProduct>(products);
    }

    private void SetButtonsInteractable(bool value)
    {
        foreach (var button in m_purchaseDisableButtons)
        {
            button.SetInteractable(value);
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        ReleaseContainers();
    }

    #region Window helpers

    private void AcquireIAPs()
    {
        // Each Refresh returns early when its container or its product list is missing.
        RefreshCoinsContainer();
        RefreshBundleContainer();
        RefreshOfferContainer();
    }

    private void ReleaseContainers()
    {
        if (m_metaCoinsContainer != null)
        {
            m_metaCoinsContainer.Clear();
        }

        if (m_metaBundlesContainer != null)
        {
            m_metaBundlesContainer.Clear();
        }

        if (m_metaOfferContainer != null)
        {
            m_metaOfferContainer.Clear();
        }
    }

    void RefreshCoinsContainer()
    {
        if (m_metaCoinsContainer == null || m_iapCoinsProducts == null)
        {
            return;
        }

        var products = m_iapCoinsProducts.ToList();

        if (!m_isExpanded)
        {
            // With 5 coin products and a preview count of 3, products 0, 1 and 2 are added; with 2
            // products, both are added.
            if (products.Count > m_coinsPreviewCount)
            {
                m_metaCoinsContainer.Add(products.GetRange(0, m_coinsPreviewCount));
            }
            else
            {
                m_metaCoinsContainer.Add(products);
            }
        }
        else
        {
            m_metaCoinsContainer.Add(products);
        }
    }

    void RefreshBundleContainer()
    {
        if (m_metaBundlesContainer == null || m_iapBundlesProducts == null)
        {
            return;
        }

        // In preview an active special offer takes the bundles' place, so nothing is assigned;
        // once expanded, bundles show together with the offer.
        if (!m_isExpanded && m_shopSpecialOffer != null && m_shopSpecialOffer.IsActive())
        {
            return;
        }
        var products = m_iapBundlesProducts.ToList();

        // With a preview count of 2 and 4 bundles, the first two by priority are assigned.
        if (!m_isExpanded)
        {
            if (products.Count > m_bundlesPreviewCount)
            {
                m_metaBundlesContainer.Assign(products.GetRange(0, m_bundlesPreviewCount));
            }
            else
            {
                m_metaBundlesContainer.Assign(products);
            }
        }
        else
        {
            m_metaBundlesContainer.Assign(products);
        }
        
    }

    void RefreshOfferContainer()
    {
        if (m_metaOfferContainer == null || m_shopSpecialOffer == null)
        {
            return;
        }

        // An offer that stopped being active after the window opened is not shown.
        if (!m_shopSpecialOffer.IsActive())
        {
            return;
        }

        m_metaOfferContainer.Assign(m_shopSpecialOffer);
        
    }

    private Sequence PlayShowAnimation()
    {
        // Returns null when any container is unassigned; ExpandOffers deals with that null.
        if (m_metaBundlesContainer == null || m_metaCoinsContainer == null || m_metaOfferContainer == null)
        {
            return null;
        }
        
        var sequence = DOTween.Sequence();
        float startTime = 0.0f;

        List<GameObject> gameObjects;

        // With an active offer, coins and offer show, and bundles show only when expanded; without
        // an offer, coins and bundles show and the offer container is hidden.
        if (m_shopSpecialOffer != null && m_shopSpecialOffer.IsActive())
        {
            Helpers.SetActiveGameObject(m_metaCoinsContainer, true);
            Helpers.SetActiveGameObject(m_metaBundlesContainer, m_isExpanded);
            Helpers.SetActiveGameObject(m_metaOfferContainer, true);
            if (m_isExpanded)
            {
                // Items animate in the order bundles, offer, then coins.
                gameObjects = m_metaBundlesContainer.gameObject.Children().ToList();
                gameObjects.AddRange(m_metaOfferContainer.gameObject.Children());
            }
            else
            {
                gameObjects = m_metaOfferContainer.gameObject.Children().ToList();
            }
            gameObjects.AddRange(m_metaCoinsContainer.gameObject.Children());
        }
        else
        {
            Helpers.SetActiveGameObject(m_metaCoinsContainer, true);
            Helpers.SetActiveGameObject(m_metaBundlesContainer, true);
            Helpers.SetActiveGameObject(m_metaOfferContainer, false);
            gameObjects = m_metaBundlesContainer.gameObject.Children().ToList();
            gameObjects.AddRange(m_metaCoinsContainer.gameObject.Children());
        }
    
        foreach (var go in gameObjects)
        {
            // Items start one interval apart, the first after one interval: with 0.1 s the third
            // item starts at 0.3 s.
            startTime += m_showAnimInterval;
            // From() makes each item grow from scale 0 up to its current scale.
            sequence.Insert(startTime, go.transform.DOScale(0.0f, m_singleItemAnimDuration).From().SetEase(m_ease));

            var canvasGroup = go.GetComponent<CanvasGroup>();
            if (canvasGroup)
            {
                // Join starts the fade together with the scale tween just inserted.
                sequence.Join(canvasGroup.DOFade(0.0f, m_singleItemAnimDuration).From());
            }
        }
        
        if (m_focusOnFreeLoot)
        {
            // The scroll waits a frame so the shown items have their positions.
            Observable.NextFrame().Subscribe(_ => PlayAutoScrollAnimation());
        }
        return sequence.Play();
    }

    private Sequence PlayHideAnimation()
    {
        if (m_metaBundlesContainer == null || m_metaCoinsContainer == null || m_metaOfferContainer == null)
        {
            return null;
        }

        float startTime = 0.0f;

        List<GameObject> gameObjects;
        
        // Children of all three containers are included, whether or not they are active.
        gameObjects = m_metaBundlesContainer.gameObject.Children().ToList();
        gameObjects.AddRange(m_metaCoinsContainer.gameObject.Children());
        gameObjects.AddRange(m_metaOfferContainer.gameObject.Children());

        var sequence = DOTween.Sequence();
        float duration = m_singleItemAnimDuration / m_hideAnimDurationDivider;
        float hideIntervalDuration = m_showAnimInterval / m_hideAnimDurationDivider;
        
        foreach (var go in gameObjects)
        {
            startTime += hideIntervalDuration;
            sequence.Insert(startTime, go.transform.DOScale(0.0f, duration).SetEase(Ease.Linear));

            var canvasGroup = go.GetComponent<CanvasGroup>();
            if (canvasGroup)
            {
                sequence.Join(canvasGroup.DOFade(0.0f, duration));
            }
        }
        // Containers are deactivated only after every item has shrunk and faded.
        sequence.OnComplete(() =>
        {
            Helpers.SetActiveGameObject(m_metaCoinsContainer, false);
            Helpers.SetActiveGameObject(m_metaBundlesContainer, false);
            Helpers.SetActiveGameObject(m_metaOfferContainer, false);
        });
        return sequence.Play();
    }

    private void PlayGlowAnimation()
    {
        if (m_metaBundlesContainer == null || m_metaCoinsContainer == null || m_metaOfferContainer == null)
        {
            return;
        }

        float startTime = 0.0f;
        bool hasChoose = false;
        // Glow start delays form one chain: bundles first, then offer, then coins.
        var bundleGlows = m_metaBundlesContainer.GetComponentsInChildren<AlphaMaskAnimator>();
        var offerGlows = m_metaOfferContainer.GetComponentsInChildren<AlphaMaskAnimator>();
        var coinsGlows = m_metaCoinsContainer.GetComponentsInChildren<AlphaMaskAnimator>();
        
        foreach (var glow in bundleGlows)
        {
            // Each bundle or offer glow starts m_delay after the previous one: 0, 0.5, 1.0 s with
            // the default.
            glow.Delay = startTime;
            glow.Speed = m_speed;
            glow.Interval = m_interval;
            glow.StartAnimationWithDelay();
            startTime += m_delay;
        }
        
        foreach (var glow in offerGlows)
        {
            glow.Delay = startTime;
            glow.Speed = m_speed;
            glow.Interval = m_interval;
            glow.StartAnimationWithDelay();
            startTime += m_delay;
        }

        foreach (var glow in coinsGlows)
        {
            glow.Delay = startTime;
            glow.Speed = m_speed;
            glow.Interval = m_interval;
            glow.StartAnimationWithDelay();
            // Coin glows go in pairs that share a delay; after two bundle glows at 0 and 0.5 s,
            // coins start at 1.0, 1.0, 1.5, 1.5, 2.0 s.
            if (hasChoose)
            {
                startTime += m_delay;
            }
            hasChoose = !hasChoose;
        }
    }

    private void PlayAutoScrollAnimation()
    {
        // Only the first producer view in the bundles container is a scroll target; without one,
        // nothing happens.
        var productBundle = m_metaBundlesContainer.gameObject.Children().OfComponent<MetaProducerView>().FirstOrDefault();
        if (productBundle == null)
        {
            return;
        }
        var pos = m_scrollContent.anchoredPosition;
        // The target x is the gap between the content's and the producer's positions, both
        // measured in the scroll rect's local space.
        pos.x = (m_scrollRect.transform.InverseTransformPoint(m_scrollContent.transform.position) - m_scrollRect.transform.InverseTransformPoint(productBundle.transform.position)).x;
        // Inertia stays off during the tween and is restored when it ends, so the ScrollRect's own
        // momentum doesn't move the content meanwhile.
        m_scrollRect.inertia = false;
        // Any running tween on the content is completed first, so two tweens never drive it at
        // once.
        m_scrollContent.DOComplete(true);
        m_scrollContent.DOAnchorPosX(pos.x, m_scrollDuration).SetDelay(m_scrollDelay).SetEase(m_scrollEase).OnComplete(() => m_scrollRect.inertia = true);
    }
    
    
    private void ScrollTo(float normPosition)
    {
        // 0 is the left end and 1 the right end; a running scroll tween is completed first.
        m_scrollRect.DOComplete(true);
        m_scrollRect.DOHorizontalNormalizedPos(normPosition, m_scrollByArrowDuration).SetEase(m_scrollEase);
    }

    /// <summary>
    /// The arrow buttons scroll to either end; each arrow shows only while the scroll position is
    /// more than m_scrollArrowsHideOffset away from its own end. Safe to call again: the listeners
    /// are replaced, not added twice.
    /// </summary>
    private void InitScrollArrows()
    {
        m_leftArrowButton.onClick.RemoveAllListeners();
        m_leftArrowButton.onClick.AddListener(() => ScrollTo(0f));
        m_rightArrowButton.onClick.RemoveAllListeners();
        m_rightArrowButton.onClick.AddListener(() => ScrollTo(1f));

        m_scrollRect.onValueChanged.RemoveListener(RefreshScrollArrows);
        m_scrollRect.onValueChanged.AddListener(RefreshScrollArrows);
        // Arrows are set once from the current position, because the listener fires only on later
        // changes.
        RefreshScrollArrows(new Vector2(m_scrollRect.horizontalNormalizedPosition, 0f));
    }

    private void RefreshScrollArrows(Vector2 normalizedPosition)
    {
        // With offset 0.1: at 0.05 only the right arrow shows, at 0.5 both show, and at 0.95 only
        // the left arrow shows.
        Helpers.SetActiveGameObject(m_leftScrollArrow, normalizedPosition.x > m_scrollArrowsHideOffset);
        Helpers.SetActiveGameObject(m_rightScrollArrow, normalizedPosition.x < 1f - m_scrollArrowsHideOffset);
    }
    #endregion
}
