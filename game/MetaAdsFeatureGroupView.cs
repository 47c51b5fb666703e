/*
 * Collects the first crystal ball ad and the first lottery configuration found through the
 * MetaManager into a container, skipping any that is missing or locked, and destroys its own game
 * object when the container then holds nothing.
 */
using System.Linq;
using AM.MetaSystem;
using UnityEngine;

public class MetaAdsFeatureGroupView : MetaView
{
    [SerializeField] MetaContainer m_container;

    public override bool AcceptsObject(MetaObject value)
    {
        return (value is MetaRewardedAd) || (value is MetaLotteryConfiguration);
    }

    protected override void OnInitialize()
    {
        // Without a container nothing is added and the object is never destroyed.
        if (m_container == null)
        {
            return;
        }

        var crystallBallAd = AM.Singleton<MetaManager>.EarlyInstance.FindObjects<MetaCrystalBallAd>().FirstOrDefault();
        if (crystallBallAd!=null&&!crystallBallAd.Locked)
        {
            m_container.Add(crystallBallAd);
        }

        var lotteryConfig = AM.Singleton<MetaManager>.EarlyInstance.FindObjects<MetaLotteryConfiguration>().FirstOrDefault();
        if (lotteryConfig != null && !lotteryConfig.Locked)
        {
            m_container.Add(lotteryConfig);
        }
        
        if (!m_container.Contents.Any())
        {
            Destroy(gameObject);
        }
    }
}
