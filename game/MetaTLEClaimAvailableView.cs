/*
 * Shows the claim-available group when IsRewardPending holds any value, even false, and the
 * unavailable group only when it is null. The two groups are always set opposite to each other.
 */
using UnityEngine;
using AM.MetaSystem;
using Utils;
using MetaModel;

public class MetaTLEClaimAvailableView : MetaView<MetaTLEWinLevels>
{
    [SerializeField] private GameObject[] m_claimAvailable;
    [SerializeField] private GameObject[] m_claimUnavailable;

    protected override void OnChanged()
    {
        var winLevels = GetObject();
        if(winLevels == null)
            return;

        m_claimAvailable.SetActive(winLevels.IsRewardPending.HasValue);
        m_claimUnavailable.SetActive(!winLevels.IsRewardPending.HasValue);
    }
}
