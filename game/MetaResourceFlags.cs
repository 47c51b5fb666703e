/*
 * Bit flags for resource kinds, so a set of resources fits in one int.
 */
using UnityEngine;

[System.Flags]
public enum MetaResourceFlags
{
	None = 0,
    /// <summary>
    /// Each shift uses the resource type's number; for example, Coins is 1 &lt;&lt; 1, which is 2.
    /// </summary>
    Coins = 1 << (int)MetaResourceType.Coins,
    Flames = 1 << (int)MetaResourceType.Flames,
    Lives = 1 << (int)MetaResourceType.Lives,
    PowerGold = 1 << (int)MetaResourceType.PowerGold,
    DoubleFlies = 1 << (int)MetaResourceType.DoubleFlies,
    BombAndLine = 1 << (int)MetaResourceType.BombAndLine,
    Cameleon = 1 << (int)MetaResourceType.Cameleon,
    Parrot = 1 << (int)MetaResourceType.Parrot,
    /// <summary>
    /// These use fixed shifts rather than MetaResourceType numbers, so Cross is 12 there but bit 9
    /// here.
    /// </summary>
    Cross = 1 << 9,
    Wand = 1 << 10,
    DChLives = 1 << 11,
    DChPoints = 1 << 12,
    Tickets = 1 << 13,
    AllResources = Coins | Flames | Lives | PowerGold | DChLives | DChPoints | Tickets,
    AllBoosters = DoubleFlies | BombAndLine | Cameleon,
    AllTools = Parrot | Cross | Wand,
    AllPowerUps = AllBoosters | AllTools,
    /// <summary>
    /// DChPoints and DChLives are already in AllResources, so listing them again changes nothing.
    /// </summary>
    All = AllResources | AllBoosters | AllTools | DChPoints | DChLives
}
