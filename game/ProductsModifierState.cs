/*
 * The two states a products modifier reports through its state stream.
 */
using UnityEngine;

public enum ProductsModifierState
{
    Activated,
    Deactivated
}
