/*
 * Kinds of level path, with Main as the default zero value.
 */
using UnityEngine;

public enum MetaLevelPathType
{
    Main,
    Dragon,
    Challenge,
    WinterEvent
}
