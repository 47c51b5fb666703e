/// <summary>
/// Stat kinds of a car meta object: two damage types and three defensive stats.
/// </summary>
public enum CarMetaStat
{
    PhysDmg,
    SpecDmg,
    Health,
    Armor,
    Resistance
}
