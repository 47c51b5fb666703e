/// <summary>
/// Component of an M3_Orb: built from a view prefab, it reacts to hits and can release and reassign
/// its view.
/// </summary>
public interface M3_OrbComponent
{
    M3_Orb Orb { get; set; }
    int FishPriority { get; }
    void Init(M3_OrbView prefab);
    bool Hit(bool hitCenter);
    bool HammerHit();
    bool IsHammerTarget();
    void ReleaseView();
    void ReassignView();
}
