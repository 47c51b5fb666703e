using System;
using System.Collections.Generic;
using UnityEngine.Serialization;
using static M3_Utils.M3_Helpers;
using Direction = M3_Utils.Direction;

[Serializable]
public class M3_FieldDescriptor: ICloneable
{
    public bool Skip;                       // Skip field in board generation
    public bool Wall;                       // Orb can't fall through it
    public bool Spawn;                      // New orbs fall from field with this marker, written at generation
    public bool Empty;                      // Empty field, written at generation

    /// <summary>
    /// Any value of 0 or more marks the field as a teleport; -1 means none.
    /// </summary>
    public int TeleportIndex = -1;          // Index of teleport's link, written to generate teleport links
    public int GrassStage;                  // 0 - no grass; 1 - double grass; 2 - single grass
    /// <summary>
    /// Keeps data saved under the old field name loading into this one.
    /// </summary>
    [FormerlySerializedAs("WaterStage")]
    public int RabbitGrassStage;
    /// <summary>
    /// HasColor checks this value, so -1 means a random color and never counts as specified.
    /// </summary>
    public int OrbColor = -1;               // -1 - random; others - specified color index
    public Direction GravDir;               // Gravity influence on orbs
    public int CageStage;
    public int IceStage;                    // 0 - no ice; 1 - ice brick; 2 - two ice bricks
    public bool Bird;                       // There is bird spawner on this field
    public bool Feather;
    public bool FeatherEater;
    public bool Squid;
    public bool Rabbit;
    public int UnderlayStage;               // 0 - no underlay; 1 - underlay
    public List<int> PossibleMelons;        // Melon indexes which are possible to set on the field
    public int LicoriceStage;
    public int CloudStage;
    public M3_SpecialOrbType SpecialOrbType = M3_SpecialOrbType.None;

    public int SpawnerStage = 0;
    public int SpawnerColor = 0;

    public object Clone()
    {
        // MemberwiseClone shares reference fields, so PossibleMelons is copied to keep clones from
        // editing the original list.
        M3_FieldDescriptor t = (M3_FieldDescriptor)MemberwiseClone();

        if (PossibleMelons != null)
            t.PossibleMelons = new List<int>(PossibleMelons);

        return t;
    }

    object ICloneable.Clone()
    {
        return Clone();
    }

    public bool HasColor() => OrbColor.IsSpecifiedColor();
}
