/*
 * Level difficulty grades, from Normal up to VeryHard.
 */
using UnityEngine;

public enum MetaMatch3LevelDifficulty
{
    Normal,
    Hard,
    VeryHard
}
