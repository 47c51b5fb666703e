/// <summary>
/// Bird orb that takes its view prefab from the birds mode by color and calls back on destruction,
/// so the mode's live bird count drops and new birds may spawn.
/// </summary>
[M3_CloudConvertPermission]
public class M3_BirdOrb : M3_Orb
{
    M3_BirdsMode m_birdMode;

    public override MetaMatch3TaskType TaskType => MetaMatch3TaskType.WakeUpBird;

    public override int FishPriority => M3_FishOrb.BirdPriority;

    public M3_BirdOrb(M3_BirdsMode birdMode, int color) : base(color)
    {
        m_birdMode = birdMode;
    }

    protected override M3_OrbView GetPrefab() => m_birdMode.GetBirdPrefab(Color);

    protected override void BeforeDestroy()
    {
        m_birdMode.BirdDestroyed();
    }
}
