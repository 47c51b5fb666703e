/// <summary>
/// Component of an M3_Field that reacts to hits and hammer hits and has a fish priority.
/// </summary>
public interface M3_FieldComponent
{
    M3_Field Field { get; set; }
    bool Hit(bool hitCenter);
    bool HammerHit();
    bool IsHammerTarget();
    int FishPriority { get; }
}
