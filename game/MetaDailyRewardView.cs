/*
 * Fills a row of daily reward slot views from the reward controller's current rewards. Days before
 * the bound object's current day index show as claimed, the current day as claimable and later
 * days as not yet claimable. The bonus content view is pointed at the current day's reward.
 */
using UnityEngine;
using AM.MetaSystem;
using Utils;
using DG.Tweening;
using System.Linq;

public class MetaDailyRewardView : MetaView<MetaDailyReward>
{
    [SerializeField]
    private MetaDailyRewardProductView[] m_rewardViews;

    [SerializeField] 
    private MetaProductBonusContentView m_bonusContentView;
    protected override void OnInitialize()
    {
        base.OnInitialize();
        var obj = GetObject();
        if (obj == null)
            return;
        if (!DailyRewardController.Initialized)
            return;

        var currentRewards = DailyRewardController.Instance.GetCurrentRewards();
        var currentDayIndex = obj.CurrentDayIndex;
        // Stops at the shorter of slots and rewards, so with 7 slots and 5 rewards only slots 0 to
        // 4 are filled and the rest stay as they were.
        for (var i = 0; i < Mathf.Min(m_rewardViews.Length, currentRewards.Count); i++)
        {
            m_rewardViews[i].SetMetaViewObject(currentRewards[i]);
            if (i < currentDayIndex)
            {
                m_rewardViews[i].InitializeView(MetaDailyReward.DailyRewardState.Claimed);
            }
            else if (currentDayIndex == i)
            {
                m_rewardViews[i].InitializeView(MetaDailyReward.DailyRewardState.ToClaim);
                m_bonusContentView.SetMetaViewObject(currentRewards[i]);
            }
            else
            {
                m_rewardViews[i].InitializeView(MetaDailyReward.DailyRewardState.UnClaimable);   
            }
        }
    }
}
