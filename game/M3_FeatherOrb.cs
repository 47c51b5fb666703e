/// <summary>
/// Feather orb whose view comes from the feathers mode by color. It registers with the mode when
/// created and deregisters just before destruction. The attribute lets clouds convert it.
/// </summary>
[M3_CloudConvertPermission]
public class M3_FeatherOrb: M3_Orb
{
    M3_FeathersMode m_feathersMode;
    public M3_FeatherOrbView View => base.View as M3_FeatherOrbView;

    public M3_FeatherOrb(M3_FeathersMode mode, int color) : base(color)
    {
        m_feathersMode = mode;
        m_feathersMode.FeatherCreated(this);
    }

    public override int FishPriority => M3_FishOrb.FeatherPriority;
    protected override M3_OrbView GetPrefab() => m_feathersMode.GetFeatherPrefab(Color);

    protected override void BeforeDestroy()
    {
        m_feathersMode.FeatherDestroyed(this);
    }
}
