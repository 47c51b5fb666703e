/*
 * Axis bit flags; combine values with bitwise OR, NONE meaning no axis.
 */
using UnityEngine;

[System.Flags]
public enum LockTransformMode
{
    NONE    = 0,
    X       = 1 << 0,
    Y       = 1 << 1,
    Z       = 1 << 2,
}
