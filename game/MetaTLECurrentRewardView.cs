/*
 * Shows the rewards on either side of the first unclaimed stage. OnChanged finds that stage's
 * index and passes it to two setters. Each setter fills an optional MetaContext with the
 * StageRewards entry just before or just after that index.
 */
using AM.MetaSystem;
using UnityEngine;

public class MetaTLECurrentRewardView : MetaView<MetaTLEWinLevels>
{
    [SerializeField] private MetaContext m_lastClaimedReward;
    [SerializeField] private MetaContext m_rewardToClaim;

    protected override void OnChanged()
    {
        var obj = GetObject();

        if (obj == null || obj.RewardsClaimed == null || obj.RewardsClaimed.Length < 4)
        {
            return;
        }

        // Stays 0 when every entry is claimed; for [true, true, false, false] it becomes 2, so the
        // last claimed slot shows StageRewards[1] and the slot to claim shows StageRewards[3].
        var rewardToClaimIndex = 0;
        
        for (var i = 0; i < obj.RewardsClaimed.Length; i++)
        {
            if (!obj.RewardsClaimed[i])
            {
                rewardToClaimIndex = i;
                break;
            }
        }

        SetLastClaimedReward(rewardToClaimIndex, obj);
        SetRewardToClaim(rewardToClaimIndex, obj);
    }

    private void SetRewardToClaim(int rewardToClaimIndex, MetaTLEWinLevels obj)
    {
        if (m_rewardToClaim != null)
        {
            if (rewardToClaimIndex >= obj.RewardsClaimed.Length)
            {
                m_rewardToClaim.SetObject(null);
                return;
            }
            
            m_rewardToClaim.SetObject(obj.StageRewards[rewardToClaimIndex + 1]);
        }
    }

    private void SetLastClaimedReward(int rewardToClaimIndex, MetaTLEWinLevels obj)
    {
        if (m_lastClaimedReward != null)
        {
            // At index 0 there is no earlier reward, so the slot is cleared instead of reading
            // StageRewards[-1].
            if (rewardToClaimIndex <= 0)
            {
                m_lastClaimedReward.SetObject(null);
                return;
            }
            
            m_lastClaimedReward.SetObject(obj.StageRewards[rewardToClaimIndex-1]);
        }
    }
}
