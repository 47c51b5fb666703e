/*
 * Keeps each product's Modifiers set in step with the state of the product modifiers referenced by
 * MetaProductModification objects. After Meta initializes and one more frame passes, it collects
 * all modifications, subscribes once to each distinct modifier's state changes, and applies or
 * clears every modification according to whether its modifier is currently active. Activation adds
 * the modification to each of its products' sets; deactivation removes it, and resets the set to
 * null when it was the last entry. ProductsController grants bonus contents from these sets. On
 * restart all product sets are cleared and the list is dropped.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AM;
using MetaModel;
using Sirenix.Utilities;
using UniRx;

public class ProductsModifierController : Singleton<ProductsModifierController>
{
    private List<MetaProductModification> m_modifications;

    protected override IEnumerator OnInitialize()
    {
        yield return Meta.WaitUntilInitialized();
        yield return null;

        m_modifications = Meta.EarlyInstance.FindObjects<MetaProductModification>().ToList();

        // Distinct gives a modifier shared by several modifications a single subscription;
        // StateChanged then handles all of its modifications together.
        foreach (var modifier in m_modifications.Select(m => m.ProductsModifier).Distinct())
        {
            modifier.OnStateChange.Subscribe(state =>
            {
                StateChanged(modifier, state);
            }).AddTo(this);
        }

        InitProducts(); 
    }

    private void InitProducts()
    {
        foreach (var modification in m_modifications)
        {
            if (modification.ProductsModifier.IsModificationActive())
            {
                Modify(modification);
            }
            else
            {
                ClearModifications(modification);
            }
        }
    }

    /// <summary>
    /// Gathers every modification that uses this modifier. States other than Activated and
    /// Deactivated leave the products untouched.
    /// </summary>
    private void StateChanged(IProductsModifier modifier, ProductsModifierState state)
    {
        var modification = m_modifications.Where(m => m.ProductsModifier.Equals(modifier)).ToList();
        if (modification.Count == 0)
        {
            return;
        }

        switch (state)
        {
            case ProductsModifierState.Activated:
                Modify(modification);
                break;
            case ProductsModifierState.Deactivated:
                ClearModifications(modification);
                break;
        }
    }

    private void Modify(List<MetaProductModification> modifications)
    {
        foreach (var modification in modifications)
        {
            Modify(modification);
        }
    }

    /// <summary>
    /// Each product's set is created on its first modification, and a modification already present
    /// is not added again.
    /// </summary>
    private void Modify(MetaProductModification modification)
    {
        foreach (var product in modification.Products)
        {
            if (product.Modifiers == null)
            {
                product.Modifiers = new HashSet<MetaProductModification>
                {
                    modification
                };
            }
            else
            {
                if (!product.Modifiers.Contains(modification))
                {
                    product.Modifiers.Add(modification);
                }
            }
        }
    }

    /// <summary>
    /// Sets Modifiers to null on every product named by any modification, whatever the sets held.
    /// </summary>
    private void ClearAllModifications()
    {
        if (m_modifications == null || m_modifications.Count == 0)
        {
            return;
        }

        m_modifications.SelectMany(modification => modification.Products).ToList().ForEach(ClearModifications);
    }

    private void ClearModifications(List<MetaProductModification> modifications)
    {
        foreach (var modification in modifications)
        {
            ClearModifications(modification);
        }
    }

    /// <summary>
    /// Products whose set is already null are skipped; a product that does not hold this
    /// modification is left unchanged.
    /// </summary>
    private void ClearModifications(MetaProductModification modification)
    {
        foreach (var product in modification.Products)
        {
            if (product.Modifiers == null)
            {
                continue;
            }

            // When the only modifier left is the one being cleared, the set is reset to null
            // instead of emptied.
            if (product.Modifiers.Count == 1 && product.Modifiers.Contains(modification))
            {
                ClearModifications(product);
            }
            else
            {
                if (product.Modifiers.Contains(modification))
                {
                    product.Modifiers.Remove(modification);
                }
            }
        }
    }

    private void ClearModifications(MetaProduct product)
    {
        product.Modifiers = null;
    }

    /// <summary>
    /// After the base restart, every product's Modifiers becomes null and the list is released.
    /// Modify and StateChanged read m_modifications, so they need OnInitialize to fill it again.
    /// </summary>
    protected override IEnumerator OnRestart(RestartMode mode)
    {
        yield return base.OnRestart(mode);
        ClearAllModifications();
        m_modifications.Clear();
        m_modifications = null;
    }
}
