/*
 * Shows the claimed, to-claim or unclaimable group for a state supplied by the caller, not read
 * from the bound product. Each group is on only for its matching state.
 */
using AM.MetaSystem;
using MetaModel;
using UnityEngine;

public class MetaDailyRewardProductView : MetaView<MetaProduct>
{
    [SerializeField] private GameObject[] m_claimedGroup = null;
    [SerializeField] private GameObject[] m_toClaimGroup = null;
    [SerializeField] private GameObject[] m_unClaimableGroup = null;

    public void InitializeView(MetaDailyReward.DailyRewardState state)
    {
        Utils.Helpers.SetActive(m_claimedGroup, state == MetaDailyReward.DailyRewardState.Claimed);
        Utils.Helpers.SetActive(m_toClaimGroup, state == MetaDailyReward.DailyRewardState.ToClaim);
        Utils.Helpers.SetActive(m_unClaimableGroup, state == MetaDailyReward.DailyRewardState.UnClaimable);
    }
}
