using System.Collections.Generic;
using AM.MetaSystem;
using UnityEngine;
using MetaModel;

/// <summary>
/// Logic to be able to activate only one in a list of decorators based on its type.
/// </summary>
public class MetaIAPProductDecoratorView : MetaView<MetaModel.MetaIAPProduct>
{
    /// <summary>
    /// Options between which to decide which one should be shown (at most one)
    /// </summary>
    [SerializeField]
    private List<IAPDecorator> m_decorators = new List<IAPDecorator>();

    /// <summary>
    /// Updates the activeness of all the decorators based on the selected value
    /// </summary>
    protected override void OnObjectChanged()
    {
        base.OnObjectChanged();
        MetaModel.MetaIAPProduct metaIAPProduct = GetObject();
        if (metaIAPProduct == null)
		{
            return;
		}

        // Each decorator group is active only when its type matches the product, so at most one
        // shows if the types differ.
        foreach (MetaModel.IAPDecorator iapDecorator in m_decorators)
        {
            Utils.Helpers.SetActive(iapDecorator.ActiveGroup, metaIAPProduct.Decoration == iapDecorator.Decorator);
        }
    }
}
