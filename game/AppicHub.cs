using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using System.Globalization;
using AppicPlay;

/// <summary>
/// Singleton that turns APSDK ad and payment events into static callbacks. Only the first instance
/// initializes, and it survives scene loads.
/// </summary>
public class AppicHub : MonoBehaviour
{
    // Singleton instance.
    private static AppicHub _instance;
    [SerializeField]
    private AppicConfig appicConfig;

    #region Ad Setup
    /// <summary>
    /// Each of these holds the caller's callback for one ad type. Show and Load assign them with
    /// "=", so a new call replaces the previous listener rather than adding one.
    /// </summary>
    private static event Action<AdState> OnSplashCallback;
    private static event Action<AdState> OnInterstitialLoadCallback;
    private static event Action<AdState> OnInterstitialCallback;
    private static event Action<AdState> OnRewardVideoCallback;
    private static event Action<AdState> OnBannerLoadCallback;
    private static event Action<AdState> OnBannerCallback;
    
    /// <summary>
    /// Initialize ads.
    /// </summary>
    private void InitAds()
    {
        // Setup configs.
        if (appicConfig == null)
        {
            // Used when no config is assigned in the inspector.
            appicConfig = Resources.Load<AppicConfig>("AppicConfigs/Android_Default");
        }
        SetupAdsDelegate();
    }

    //Splash

    private void OnSpLashPresentSuccess(string slotId)
    {
        if (OnSplashCallback != null)
        {
            OnSplashCallback(AdState.Presented);
        }
    }

    private void OnSplashPresentFailed(string slotId, string error)
    {
        if (OnSplashCallback != null)
        {
            OnSplashCallback(AdState.PresentFailed);
        }
    }

    private void OnSplashAdClicked(string slotId)
    {
        if (OnSplashCallback != null)
        {
            OnSplashCallback(AdState.Clicked);
        }
    }

    private void OnSplashClosed(string slotId)
    {
        if (OnSplashCallback != null)
        {
            OnSplashCallback(AdState.Closed);
        }
    }

    // Interstitial

    private void OnInterstitialLoadSuccess(string slotId)
    {
        if (OnInterstitialLoadCallback != null)
        {
            OnInterstitialLoadCallback(AdState.Loaded);
        }
    }

    private void OnInterstitialLoadFailed(string slotId, string error)
    {
        if (OnInterstitialLoadCallback != null)
        {
            OnInterstitialLoadCallback(AdState.LoadFailed);
        }
    }

    private void OnInterstitialADPresent(string slotId)
    {
        if (OnInterstitialCallback != null)
        {
            OnInterstitialCallback(AdState.Presented);
        }
    }

    private void OnInterstitialAdPresentFailed(string slotId, string error)
    {
        if (OnInterstitialCallback != null)
        {
            OnInterstitialCallback(AdState.PresentFailed);
        }
    }

    private void OnInterstitialClick(string slotId)
    {
        if (OnInterstitialCallback != null)
        {
            OnInterstitialCallback(AdState.Clicked);
        }
    }

    private void OnInterstitialClosed(string slotId)
    {
        if (OnInterstitialCallback != null)
        {
            OnInterstitialCallback(AdState.Closed);
        }
        // A closed interstitial is reloaded for the same slot so the next show has an ad ready.
        // This also replaces any pending load callback with one that has no actions.
        LoadInterstitial(slotId);
    }

    // Reward Video

    private void OnRewardVideoPresent()
    {
        if (OnRewardVideoCallback != null)
        {
            OnRewardVideoCallback(AdState.Presented);
        }
    }

    private void OnRewardVideoPresentFail(string error)
    {
        if (OnRewardVideoCallback != null)
        {
            OnRewardVideoCallback(AdState.PresentFailed);
        }
    }

    private void OnRewardVideoComplete()
    {
        if (OnRewardVideoCallback != null)
        {
            OnRewardVideoCallback(AdState.Rewarded);
        }
    }

    /// <summary>
    /// A skipped video is reported as Closed, the same state a dismissal uses. Completion arrives
    /// separately as Rewarded.
    /// </summary>
    private void OnRewardVideoSkip()
    {
        if (OnRewardVideoCallback != null)
        {
            OnRewardVideoCallback(AdState.Closed);
        }
    }

    // Banner

    private void OnBannerLoadSuccess(string slotId)
    {
        if (OnBannerLoadCallback != null)
        {
            OnBannerLoadCallback(AdState.Loaded);
        }
    }

    private void OnBannerLoadFailed(string slotId, string error)
    {
        if (OnBannerLoadCallback != null)
        {
            OnBannerLoadCallback(AdState.LoadFailed);
        }
    }

    private void OnBannerPresent(string slotId)
    {
        if (OnBannerCallback != null)
        {
            OnBannerCallback(AdState.Presented);
        }
    }

    private void OnBannerRemoved(string slotId)
    {
        if (OnBannerCallback != null)
        {
            OnBannerCallback(AdState.Closed);
        }
    }

    /// <summary>
    /// Each call adds another subscription, so this must run once. Awake ensures that by returning
    /// early for every later instance.
    /// </summary>
    private void SetupAdsDelegate()
    {
        // Sucess Delegate.
        APSDK.splashPresentSuccess += OnSpLashPresentSuccess;
        APSDK.splashPresentFail += OnSplashPresentFailed;
        APSDK.splashADClick += OnSplashAdClicked;
        APSDK.splashADDismiss += OnSplashClosed;
        APSDK.interstitialADLoadSuccess += OnInterstitialLoadSuccess;
        APSDK.interstitialADLoadFail += OnInterstitialLoadFailed;
        APSDK.interstitialADClick += OnInterstitialClick;
        APSDK.interstitialADPresent += OnInterstitialADPresent;
        APSDK.interstitialShowFail += OnInterstitialAdPresentFailed;
        APSDK.interstitialADDismiss += OnInterstitialClosed;
        APSDK.rewardVideoADPresentSuccess += OnRewardVideoPresent;
        APSDK.rewardVideoADPresentFail += OnRewardVideoPresentFail;
        APSDK.rewardVideoADPresentComplete += OnRewardVideoComplete;
        APSDK.rewardVideoADPresentSkip += OnRewardVideoSkip;
        APSDK.bannerLoadComplete += OnBannerLoadSuccess;
        APSDK.bannerLoadFailed += OnBannerLoadFailed;
        APSDK.bannerPresentScreen += OnBannerPresent;
        APSDK.bannerPresentScreenDismissed += OnBannerRemoved;
    }

    /// <summary>
    /// Get an interstitial id based on index.
    /// If the index is out of the array boundary, it will return the first id.
    /// If the config is null, it will print an error message and return an empty string.
    /// </summary>
    /// <returns>The interstitial identifier.</returns>
    /// <param name="index">Index.</param>
    public static string GetInterstitialId(int index)
    {
        // Requires Awake to have set _instance. With a missing or empty id list it logs an error
        // and returns a single space.
        if (_instance.appicConfig.interstitialIds == null || _instance.appicConfig.interstitialIds.Length == 0)
        {
            Debug.LogError("The ads config is null, please add a valid ads config!");
            return " ";
        }
        string[] idArr = _instance.appicConfig.interstitialIds;
        // An index past the end falls back to the first id. Example: with 3 ids, index 5 returns
        // idArr[0].
        return index < idArr.Length ? idArr[index] : idArr[0];
    }

    /// <summary>
    /// Starts one load per configured id. Each call replaces OnInterstitialLoadCallback, so only
    /// the last request's callback remains.
    /// </summary>
    private void LoadAllInterstitial()
    {
        foreach (string s in appicConfig.interstitialIds)
        {
            LoadInterstitial(s);
        }
    }

    /// <summary>
    /// Determines whether reward video is ready to show.
    /// </summary>
    /// <returns><c>true</c> if this instance is reward video available; otherwise, <c>false</c>.</returns>
    public static bool IsRewardVideoAvailable()
    {
        return APSDK.isRewardVideoADAvaliable();
    }
    /// <summary>
    /// Determines whether interstitial is ready to show.
    /// </summary>
    /// <returns><c>true</c> if this instance is interstitial available; otherwise, <c>false</c>.</returns>
    /// <param name="slotId">Slot identifier.</param>
    public static bool IsInterstitialAvailable(string slotId = "")
    {
        // An empty string means "use the first configured id".
        if (slotId == "")
        {
            slotId = GetInterstitialId(0);
        }
        return APSDK.isInterstitialAvaliable(slotId);
    }
    /// <summary>
    /// Determines whether interstitial id is ready to show.
    /// </summary>
    /// <returns><c>true</c> if this instance is interstitial available; otherwise, <c>false</c>.</returns>
    /// <param name="slotIdIndex">Slot identifier index.</param>
    public static bool IsInterstitialAvailable(int slotIdIndex = -1)
    {
        string interstitialId = string.Empty;
        // -1 is the default and maps to index 0.
        if (slotIdIndex == -1)
        {
            interstitialId = GetInterstitialId(0);
        }
        else
        {
            interstitialId = GetInterstitialId(slotIdIndex);
        }
        return APSDK.isInterstitialAvaliable(interstitialId);
    }

    /// <summary>
    /// Loads the interstitial.
    /// </summary>
    /// <param name="slotId">Slot identifier.</param>
    /// <param name="loadSuccess">Load success callback.</param>
    /// <param name="loadFailed">Load failed callback.</param>
    private static void LoadInterstitial(string slotId, Action loadSuccess = null, Action loadFailed = null)
    {
        // Clear delegate.
        OnInterstitialLoadCallback = null;
        // Clearing and then assigning means only the newest load request gets callbacks. Load
        // events are not filtered by slot, so a result from an earlier slot's load reaches this
        // callback too.
        OnInterstitialLoadCallback = (state) =>
        {
            if (state == AdState.Loaded)
            {
                if (loadSuccess != null)
                {
                    loadSuccess();
                }
            }
            else if (state == AdState.LoadFailed)
            {
                if (loadFailed != null)
                {
                    loadFailed();
                }
            }
        };
        APSDK.loadInterstitial(slotId);
    }

    /// <summary>
    /// Shows ads.
    /// </summary>
    /// <param name="type">Type.</param>
    /// <param name="slotId">Slot identifier.</param>
    /// <param name="callback">Callback.</param>
    public static void ShowAd(AdType type, string slotId = "", Action<AdState> callback = null)
    {
        // Banner and Native are ignored here. Banners go through LoadAndShowBanner.
        switch (type)
        {
            case AdType.Splash:
                ShowSplash(slotId, callback);
                break;
            case AdType.Interstitial:
                ShowInterstitial(slotId, callback);
                break;
            case AdType.RewardVideo:
                ShowRewardVideo(callback);
                break;
        }
    }
    /// <summary>
    /// Shows the web view.
    /// </summary>
    /// <param name="url">URL.</param>
    public static void ShowWebView(string url)
    {
        APSDK.startWebViewActivity(url);
    }
    /// <summary>
    /// Shows the web view.
    /// </summary>
    /// <param name="url">URL.</param>
    /// <param name="title">Title.</param>
    public static void ShowWebView(string url, string title)
    {
        APSDK.startWebViewActivity(url, title);
    }

    /// <summary>
    /// Shows the splash ad.
    /// </summary>
    /// <param name="slotId">Slot identifier.</param>
    /// <param name="callback">Callback.</param>
    public static void ShowSplash(string slotId, Action<AdState> callback = null)
    {
        // A null or empty id shows nothing, and the callback is never called.
        if (string.IsNullOrEmpty(slotId))
        {
            return;
        }
        OnSplashCallback = callback;
        APSDK.showSplash(slotId);
    }
    /// <summary>
    /// Shows the interstitial. If the ad is not available, it will load a new ad instead.
    /// </summary>
    /// <param name="slotId">Slot identifier.</param>
    /// <param name="callback">Callback.</param>
    public static void ShowInterstitial(string slotId, Action<AdState> callback)
    {
        // When no ad is ready, nothing is shown and the callback never runs. A load is started so
        // that a later call can succeed.
        if (slotId == "")
        {
            slotId = GetInterstitialId(0);
        }
        if (!IsInterstitialAvailable(slotId))
        {
            LoadInterstitial(slotId);
            return;
        }
        OnInterstitialCallback = callback;
        APSDK.showInterstitial(slotId);
    }
    /// <summary>
    /// Shows the interstitial. If the ad is not available, it will load a new ad instead.
    /// </summary>
    /// <param name="slotIdIndex">Slot identifier in specified index of the list inside the adsConfig, -1 refer to index 0.</param>
    /// <param name="closeCb">CloseCallback.</param>
    public static void ShowInterstitial(int slotIdIndex = -1, Action closeCb = null)
    {
        string interstitialId = string.Empty;
        if (slotIdIndex == -1)
        {
            interstitialId = GetInterstitialId(0);
        }
        else
        {
            interstitialId = GetInterstitialId(slotIdIndex);
        }

        // No valid interstitial id, retrieve the first one.
        if (interstitialId == "")
        {
            interstitialId = GetInterstitialId(0);
        }

        // Reload if the interstitial is not available.
        if (!IsInterstitialAvailable(interstitialId))
        {
            LoadInterstitial(interstitialId);
            return;
        }

        // Only Closed is forwarded. If presentation fails, closeCb never runs.
        OnInterstitialCallback = (state) =>
        {
            if (state == AdState.Closed && closeCb != null)
            {
                closeCb();
            }
        };
        APSDK.showInterstitial(interstitialId);
    }

    /// <summary>
    /// Shows the interstitial. If the ad is not available, it will load a new ad instead.
    /// </summary>
    /// <param name="slotId">Slot identifier.</param>
    /// <param name="closeCb">CloseCallback.</param>
    public static void ShowInterstitial(string slotId = "", Action closeCb = null)
    {
        // No valid interstitial id, retrieve the first one from config.
        if (slotId == "")
        {
            slotId = GetInterstitialId(0);
        }

        // Reload if the interstitial is not available.
        if (!IsInterstitialAvailable(slotId))
        {
            LoadInterstitial(slotId);
            return;
        }

        OnInterstitialCallback = (state) =>
        {
            if (state == AdState.Closed && closeCb != null)
            {
                closeCb();
            }
        };
        APSDK.showInterstitial(slotId);
    }

    /// <summary>
    /// Shows the reward video.
    /// </summary>
    /// <param name="callback">Callback.</param>
    public static void ShowRewardVideo(Action<AdState> callback)
    {
        // Unlike the parameterless overload, this does not check availability before showing.
        OnRewardVideoCallback = callback;
        APSDK.showRewardVideoAD();
    }

    /// <summary>
    /// Shows the reward video.
    /// </summary>
    /// <param name="rewardCb">Reward callback, executed when gets reward.</param>
    /// <param name="closeCb">Close callback, executed when the ad is closed.</param>
    public static void ShowRewardVideo(Action rewardCb = null, Action closeCb = null, Action presentCb = null)
    {
        // Returns silently when no video is ready and none of the callbacks run. Callers waiting
        // on closeCb should check IsRewardVideoAvailable first.
        if (!IsRewardVideoAvailable())
        {
            return;
        }
        // Presented, Rewarded and Closed come as separate events. The reward depends on Rewarded,
        // not on Closed.
        OnRewardVideoCallback = (state) =>
        {
            if (state == AdState.Presented && presentCb != null)
            {
                presentCb();
            }

            if (state == AdState.Rewarded && rewardCb != null)
            {
                rewardCb();
            }

            if (state == AdState.Closed && closeCb != null)
            {
                closeCb();
            }
        };
        APSDK.showRewardVideoAD();
    }

    /// <summary>
    /// Loads and shows the Banner.
    /// </summary>
    /// <param name="slotId">Slot identifier.</param>
    /// <param name="bannerSize">Banner size.</param>
    /// <param name="x">The x coordinate.</param>
    /// <param name="y">The y coordinate.</param>
    /// <param name="presentCb">Present cb.</param>
    /// <param name="closeCb">Close cb.</param>
    public static void LoadAndShowBanner(string slotId, APSDK.BANNER_SIZE bannerSize, int x, int y, Action presentCb = null, Action closeCb = null)
    {
        // Clear delegate.
        OnBannerCallback = null;
        // Replaces any earlier banner listener. Banner events are not filtered by slot, so with
        // several banners only these callbacks fire, for events from any slot.
        OnBannerCallback = (state) =>
        {
            if (state == AdState.Presented && presentCb != null)
            {
                presentCb();
            }

            if (state == AdState.Closed && closeCb != null)
            {
                closeCb();
            }
        };

        APSDK.loadAndPresentBanner(slotId, bannerSize, x, y);
    }
    /// <summary>
    /// Shows the banner.
    /// </summary>
    /// <param name="slotId">Slot identifier.</param>
    public static void ShowBanner(string slotId)
    {
        APSDK.showBanner(slotId);
    }
    /// <summary>
    /// Hides the banner.
    /// </summary>
    /// <param name="slotId">Slot identifier.</param>
    public static void HideBanner(string slotId)
    {
        APSDK.hideBanner(slotId);
    }
    /// <summary>
    /// Destroies the banner.
    /// </summary>
    /// <param name="slotId">Slot identifier.</param>
    public static void DestroyBanner(string slotId)
    {
        APSDK.removeAndDestroyBanner(slotId);
    }

    public static void ShowNative(string slotId)
    {

    }

    /// <summary>
    /// The state of the ad.
    /// </summary>
    public enum AdState
    {
        /// <summary>
        /// When the ad is loaded successfully
        /// </summary>
        Loaded,
        /// <summary>
        /// When the ad is failed to load.
        /// </summary>
        LoadFailed,
        /// <summary>
        /// When the ad start to show.
        /// </summary>
        Presented,
        /// <summary>
        /// When the ad failed to show.
        /// </summary>
        PresentFailed,
        /// <summary>
        /// When the ad is clicked.
        /// </summary>
        Clicked,
        /// <summary>
        /// When gets reward after watch the full reward video.
        /// </summary>
        Rewarded,
        /// <summary>
        /// When the ad is closed.
        /// </summary>
        Closed
    }

    /// <summary>
    /// The ad types.
    /// </summary>
    public enum AdType
    {
        Splash,
        Banner,
        Interstitial,
        RewardVideo,
        Native
    }

    #endregion

    // Use this for initialization
    void Awake()
    {
        // A later hub returns before Init, so SDK delegates are never subscribed twice and
        // _instance keeps the first hub.
        if (_instance)
        {
            Destroy(gameObject);
            return;
        }
        _instance = this;
        DontDestroyOnLoad(gameObject);
        Init();
        EventPush.PushEvent("testTD");
    }

    // Init SDK objects.
    private void Init()
    {
        // Delegates are attached and pending orders restored before APSDK.init, so events raised
        // from init onward reach these handlers.
        InitAds();
        InitPayment();

        // Initialize SDK.
        APSDK.init(appicConfig.appInfo);
    }

    // Use this for initialization
    void Start()
    {
        if (_instance != this)
        {
            return;
        }
        // Show splash ad.
        ShowSplash(appicConfig.splashId);
        // Start runs after every Awake, so the SDK is already initialized when the splash and
        // interstitial loads are requested.
        LoadAllInterstitial();
    }

    #region Payment

    // pay result
    public static event Action<bool> PaymentCallBack;

    public static event Action<CheckOrderState> CheckOrderCallback;

    void SetupPaymentDelegates()
    {
        APSDK.PaySuccess += OnPaymentSuccess;

        APSDK.PayFailed += OnPaymentFailed;

        APSDK.CheckOrderFailed += OnCheckOrderFailed;

        APSDK.CheckResultOrderCompleted += OnCheckOrderCompleted;

        APSDK.CheckResultOrderNotCompleted += OnCheckOrderIncomplete;

        APSDK.CheckResultOrderCompletedAndHasAlreadyCheckedBefore += OnCheckOrderDuplicated;
    }

    void InitPayment()
    {
        // Restores the comma-separated order ids saved by SetPendingOrder. With no saved value
        // GetString returns "", and the list stays empty.
        OrdersToList(PlayerPrefs.GetString("PendingOrders"));
        SetupPaymentDelegates();
    }

    private void OnPaymentSuccess(string iapId, string orderId)
    {
        if (PaymentCallBack != null)
        {
            PaymentCallBack(true);
        }
    }

    private void OnPaymentFailed(string iapId, string orderId, int errorCode, string errorMessage)
    {
        if (PaymentCallBack != null)
        {
            PaymentCallBack(false);
        }
    }

    /// <summary>
    /// Initiate a Pay call, setup callback actions
    /// </summary>
    /// <param name="iapId"> IapId.</param>
    /// <param name="paymentSuccess">Successed callback.</param>
    /// <param name="paymentFailed">Failed callback.</param>
    public static void Pay(string iapId, Action paymentSuccess, Action paymentFailed = null)
    {
        // Clear delegate.
        PaymentCallBack = null;
        // Clearing first means only the latest Pay call's callbacks run. paymentSuccess is invoked
        // without a null check, so it must not be null.
        PaymentCallBack += (bool success) =>
        {
            if (success)
            {
                paymentSuccess();
            }
            else
            {
                if (paymentFailed != null)
                {
                    paymentFailed();
                }
            }
        };

        // The id is "<local time>|<iapId>". The time text follows the device's current culture, so
        // its format varies between devices.
        string orderId = GenerateOrderId(iapId);
        APSDK.pay(iapId, orderId);
    }

    // generate order id {time stamp}|{iap id}
    private static string GenerateOrderId(string iapId)
    {
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.Append(DateTime.Now.ToString(CultureInfo.CurrentCulture));
        stringBuilder.Append("|");
        stringBuilder.Append(iapId);
        string orderID = stringBuilder.ToString();
        stringBuilder.Clear();
        return orderID;
    }

    private void OnCheckOrderFailed(string orderId)
    {
        if (CheckOrderCallback != null)
        {
            CheckOrderCallback(CheckOrderState.Failed);
        }
    }

    /// <summary>
    /// Completed, Incomplete and Duplicated all drop the order from the pending list. Only Failed
    /// keeps it for another CheckOrder pass.
    /// </summary>
    private void OnCheckOrderCompleted(string orderId)
    {
        if (CheckOrderCallback != null)
        {
            CheckOrderCallback(CheckOrderState.Completed);
        }
        SetPendingOrder(orderId, false);
    }

    private void OnCheckOrderIncomplete(string orderId)
    {
        if (CheckOrderCallback != null)
        {
            CheckOrderCallback(CheckOrderState.Incomplete);
        }
        SetPendingOrder(orderId, false);
    }

    private void OnCheckOrderDuplicated(string orderId)
    {
        if (CheckOrderCallback != null)
        {
            CheckOrderCallback(CheckOrderState.Duplicated);
        }
        SetPendingOrder(orderId, false);
    }

    /// <summary>
    /// Every change is written to the "PendingOrders" pref and saved at once, so the list survives
    /// a restart. Removing an unknown id changes nothing but still rewrites the pref.
    /// </summary>
    private static void SetPendingOrder(string orderId, bool adding)
    {
        if (adding)
        {
            _instance.pendingOrders.Add(orderId);
        }
        else
        {
            if (_instance.pendingOrders.Contains(orderId))
            {
                _instance.pendingOrders.Remove(orderId);
            }

        }
        PlayerPrefs.SetString("PendingOrders", OrdersToString(_instance.pendingOrders));
        PlayerPrefs.Save();
    }

    public static void CheckOrder()
    {
        // Sends one check per pending order. Results come back through the check events registered
        // in SetupPaymentDelegates.
        for (int i = 0; i < _instance.pendingOrders.Count; i++)
        {
            APSDK.checkOrder(_instance.pendingOrders[i]);
        }
    }

    /// <summary>
    /// Joins the ids with "," and leaves no trailing comma. An empty list gives "". It shares one
    /// static builder and clears it before returning.
    /// </summary>
    public static string OrdersToString(List<string> list)
    {
        for (int i = 0; i < list.Count; i++)
        {
            _stringBuilder.Append(list[i]);
            if (i != list.Count - 1)
            {
                _stringBuilder.Append(",");
            }
        }
        string combinedStr = _stringBuilder.ToString();
        _stringBuilder.Clear();
        return combinedStr;
    }

    private void OrdersToList(string orderStr)
    {
        // RemoveEmptyEntries drops blanks left by stray commas. When nothing remains, the existing
        // empty list is kept.
        string[] orders = orderStr.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        if (orders.Length > 0)
        {
            pendingOrders = orders.ToList();
        }
    }

    public enum CheckOrderState
    {
        Failed, Completed, Incomplete, Duplicated
    }

    /// <summary>
    /// Needs to check order before initiate
    /// </summary>
    private List<string> pendingOrders = new List<string>();
    /// <summary>
    /// Combines the pending orders. Reuse to avoid gc.
    /// </summary>
    private static StringBuilder _stringBuilder = new StringBuilder();
    #endregion

}
