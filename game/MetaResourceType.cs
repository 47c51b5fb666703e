/*
 * Resource kinds with explicit numbers, which MetaResourceFlags uses as bit positions for Coins
 * through Parrot.
 */
using UnityEngine;

public enum MetaResourceType
{ 
	General = 0,
	Coins = 1,
	Flames = 2,
	Lives = 3,
	PowerGold = 4,
	DoubleFlies = 5,
    BombAndLine = 6,
    Cameleon = 7,
    Parrot = 8,
    Shuffle = 9,
    DestroyLineHorizontal = 10,
	DestroyLineVertical = 11,
    Cross = 12,
    Wand = 13,
	DChLives = 14,
	DChPoints = 15,
	Tickets = 16
}
