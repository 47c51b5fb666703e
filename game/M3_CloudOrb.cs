/// <summary>
/// Cloud obstacle orb that is neither moveable nor interactable and takes its view from the cloud
/// mode. Each hit is reported so that turn's cloud spread is cancelled, and it leaves the mode's
/// tracking on destruction. Fish priority falls with stage: stage 5 yields half of
/// CloudLastStagePriority.
/// </summary>
public class M3_CloudOrb : M3_StageOrb
{
    M3_CloudMode m_mode;

    public override MetaMatch3TaskType TaskType => MetaMatch3TaskType.EvaporateCloud;
    
    public override int FishPriority => (int)(M3_FishOrb.CloudLastStagePriority - (float)Stage * M3_FishOrb.CloudLastStagePriority / 10f);

    public M3_CloudOrb(M3_CloudMode mode, int stage) : base(stage)
    {
        m_mode = mode;
        Moveable = false;
        Interactable = false;
    }

    protected override M3_OrbView GetPrefab() => m_mode.GetCloudPrefab();

    protected override void PerformHit(bool hitCenter, ref bool consumeHit)
    {
        m_mode.CloudHitted();
        base.PerformHit(hitCenter, ref consumeHit);
    }

    protected override void BeforeDestroy()
    {
        base.BeforeDestroy();
        m_mode.CloudRemoved(this);
    }
}
