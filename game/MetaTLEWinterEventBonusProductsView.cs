/*
 * Fills the winter event's bonus product views. Each difficulty, the daily challenge and the
 * dragon path get their own view. One more view shows the reward for the level currently being
 * played. Initialization clears every view, and each change reloads them from the event.
 */
using UnityEngine;
using MetaModel;
using AM.MetaSystem;
using Utils;

public class MetaTLEWinterEventBonusProductsView : MetaView<MetaTLEWinterEvent>
{
    [SerializeField]
    private MetaView m_mainPathNormalLevelBonus;

    [SerializeField]
    private MetaView m_mainPathHardLevelBonus;

    [SerializeField]
    private MetaView m_mainPathVeryHardLevelBonus;

    [Space(5)]
    [SerializeField]
    private MetaView m_dailyChallengeBonus;

    [Space(5)]
    [SerializeField]
    private MetaView m_dragonPathBonus;

    [Space(10)]
    [Header("Current level")]
    [SerializeField]
    private MetaView m_levelPathReward;

    protected override void OnInitialize()
    {
        // Clearing at start keeps stale products from showing before the first OnChanged.
        m_mainPathNormalLevelBonus.SetMetaViewObject(null);
        m_mainPathHardLevelBonus.SetMetaViewObject(null);
        m_mainPathVeryHardLevelBonus.SetMetaViewObject(null);
        m_dailyChallengeBonus.SetMetaViewObject(null);
        m_dragonPathBonus.SetMetaViewObject(null);
        m_levelPathReward.SetMetaViewObject(null);
    }

    protected override void OnChanged()
    {
        MetaTLEWinterEvent tle = GetObject<MetaTLEWinterEvent>();
        if (tle == null)
            return;

        m_mainPathNormalLevelBonus.SetMetaViewObject(tle.GetMainPathNormalBonus());
        m_mainPathHardLevelBonus.SetMetaViewObject(tle.GetMainPathHardBonus());
        m_mainPathVeryHardLevelBonus.SetMetaViewObject(tle.GetMainPathVeryHardBonus());
        m_dailyChallengeBonus.SetMetaViewObject(tle.GetDailyChallengeBonus());
        m_dragonPathBonus.SetMetaViewObject(tle.GetDragonPathReward());
        
        // CurrentLevel is read from static state, not from the viewed object. Without a current
        // level or path the level reward view keeps whatever it showed before.
        MetaMatch3Level currentLevel = MetaMatch3Level.CurrentLevel;
        if (m_levelPathReward == null || currentLevel == null || currentLevel.Path == null)
            return;

        MetaProduct currentLevelRewards;
        // Main path rewards depend on the level's difficulty; the other path types each map to one
        // fixed product. Any unlisted path type clears the view.
        switch (currentLevel.Path.PathType)
        {
            case MetaLevelPathType.Main:
                currentLevelRewards = tle.GetMainPathBonusBaseOnDifficulty(currentLevel.Difficulty);
                break;
            case MetaLevelPathType.Challenge:
                currentLevelRewards = tle.GetDailyChallengeBonus();
                break;
            case MetaLevelPathType.WinterEvent:
                currentLevelRewards = tle.GetEventLevelReward();
                break;
            case MetaLevelPathType.Dragon:
                currentLevelRewards = tle.GetDragonPathReward();
                break;
            default:
                currentLevelRewards = null;
                break;
        }
        m_levelPathReward.SetMetaViewObject(currentLevelRewards);
    }
}
