using UnityEngine;

/// <summary>
/// CollectColor1 to CollectColor6 take the contiguous values 1 to 6; Spawner1 to Spawner6 follow
/// CatchRabbit, one per spawned colour (Spawner1 + colour).
/// </summary>
public enum MetaMatch3TaskType
{
    CollectAnyFruit,
    CollectColor1,
    CollectColor2,
    CollectColor3,
    CollectColor4,
    CollectColor5,
    CollectColor6,
    DestroyGrass,
    DescendSquid,
    FindWatermelon,
    DestroyCoconut,
    WakeUpBird,
    EvaporateCloud,
    FeedFeathers,
    DestroyIce,
    SpreadSand,
    CatchRabbit,
    Spawner1,
    Spawner2,
    Spawner3,
    Spawner4,
    Spawner5,
    Spawner6
}
