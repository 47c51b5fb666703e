/*
 * Connects every watch-ad button to a request for a crystal ball rewarded ad. With an internet
 * connection the rewarded-ads controller plays the ad. Without one, the open crystal ball window,
 * if there is one, shows its connection error instead.
 */
using AM;
using AM.MetaSystem;
using AM.WindowSystem;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class MetaCrystalBallButtonsHandlerView : MetaView<MetaCrystalBallAd>
{
    [SerializeField] private Button[] m_watchAdButton;

    protected override void OnInitialize()
    {
        foreach (var button in m_watchAdButton) button.OnClickAsObservable().Subscribe(OnWatchAdClicked).AddTo(this);
    }

    private void WatchAdPerformed()
    {
        // A click does nothing until both the ads controller and the internet manager singletons
        // exist.
        if (!Singleton<MetaRewardedAdsController>.Initialized || !Singleton<InternetManager>.Initialized)
        {
            return;
        }

        if (Singleton<InternetManager>.Instance.IsConnected())
        {
            Singleton<MetaRewardedAdsController>.Instance.WatchCrystalBallAd();
        }
        else if (Singleton<WindowManager>.Initialized)
        {
            MetaWindow_CrystalBall window = Singleton<WindowManager>.Instance.GetOpenWindow<MetaWindow_CrystalBall>();

            if (window != null)
            {
                window.OpenInternetConnectionError();
            }
        }
    }

    private void OnWatchAdClicked(Unit _)
    {
        WatchAdPerformed();
    }
}
