/*
 * Daily reward popup whose two buttons call the DailyRewardController. The plain claim closes the
 * window after claiming, while the ad-backed claim leaves it open. Both buttons do nothing while
 * the controller is not initialized, and OnCancel always returns false.
 */
using AM;
using AM.WindowSystem;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

[StaticPrefab("Assets/_Bundles/UI/UI_Commons/Prefabs/MetaWindows/Purchases/MetaWindow_DailyReward.prefab")]
[StaticPrefabScene("Assets/_Scenes/MetaWindows/Purchases/MetaWindow_DailyReward.unity")]
public class MetaWindow_DailyReward : LandaBexWindow
{
    [SerializeField] private Button m_claimButton;
    [SerializeField] private Button m_advertButton;

    protected override void Start()
    {
        base.Start();
        Utils.Helpers.AddListenerOnClick(m_claimButton, Claim);
        Utils.Helpers.AddListenerOnClick(m_advertButton, ClaimWithAd);
    }

    private void Claim()
    {
        if (!DailyRewardController.Initialized)
        {
            return;
        }
        
        DailyRewardController.Instance.Claim();
        CloseWindow();
    }
    
    private void ClaimWithAd()
    {
        if (!DailyRewardController.Initialized)
        {
            return;
        }
        
        // No CloseWindow follows here, unlike Claim, so the window stays open after the ad claim
        // starts.
        DailyRewardController.Instance.ClaimWithAd();
    }

    public override bool OnCancel()
    {
        return false;
    }
}
