/*
 * Stage orb for licorice that takes its prefab from the licorice mode and, before destruction,
 * leaves that mode's count so new licorice can spawn.
 */
using UnityEngine;

[M3_CloudConvertPermission]
public class M3_LicoriceOrb : M3_StageOrb
{
    private M3_LicoriceMode m_mode;

    public override MetaMatch3TaskType TaskType => MetaMatch3TaskType.DestroyCoconut;
    public override int FishPriority => M3_FishOrb.LicoriceLastStagePriority-Stage*5;

    public M3_LicoriceOrb(M3_LicoriceMode mode,int stage) : base(stage)
    {
        m_mode = mode;
    }

    protected override M3_OrbView GetPrefab()
    {
        return m_mode.GetLicoricePrefab();
    }

    protected override void BeforeDestroy()
    {
        base.BeforeDestroy();
        m_mode.LicoriceRemoved(this);
    }
}
