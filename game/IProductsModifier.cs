/*
 * Reports whether a products modification is active and streams its state changes.
 */
using UnityEngine;
using System;

public interface IProductsModifier
{
    bool IsModificationActive();
    IObservable<ProductsModifierState> OnStateChange { get; }
}
