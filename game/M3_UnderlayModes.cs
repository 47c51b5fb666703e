/// <summary>
/// Stage ranges per underlay: melon covers 1 to 2, sand only 3, and water only 4, with no overlap.
/// </summary>
public static class M3_UnderlayModes
{
    public const int MELON_MIN_STAGE = 1;
    public const int MELON_MAX_STAGE = 2;
    public const int SAND_MIN_STAGE = 3;
    public const int SAND_MAX_STAGE = 3;
    public const int WATER_MIN_STAGE = 4;
    public const int WATER_MAX_STAGE = 4;
}
