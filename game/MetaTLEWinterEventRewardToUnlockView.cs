/*
 * Shows the stage reward the player is working toward. An out-of-range index leaves the view
 * unchanged. A pending reward steps the index back one, and an index below zero wraps to the last
 * reward.
 */
using AM.MetaSystem;
using UnityEngine;
using Utils;

public class MetaTLEWinterEventRewardToUnlockView : MetaView<MetaTLEWinterEvent>
{
    [SerializeField]
    private MetaView m_view;

    protected override void OnObjectChanged()
    {
        var tle = GetObject<MetaTLEWinterEvent>();
        if (tle == null)
            return;
        
        int currentIndex = tle.GetRewardToClaimIndex();
        if (currentIndex >= tle.StageRewards.Length)
        {
            return;
        }

        if (tle.IsRewardPending.HasValue)
        {
            currentIndex--;
        }

        // For example, index 0 with a reward pending becomes -1 and then points at the last
        // reward.
        if (currentIndex < 0)
        {
            currentIndex = tle.StageRewards.Length - 1;
        }

        var currentReward = tle.StageRewards[currentIndex];
        m_view.SetMetaViewObject(currentReward);
    }
}
