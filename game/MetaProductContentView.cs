/*
 * Adds every content entry of the product to m_productContentContainer whenever the product
 * changes; nothing happens when either is missing.
 */
using UnityEngine;

using MetaModel;

using AM.MetaSystem;

public class MetaProductContentView : MetaView<MetaProduct>
{
    [SerializeField] MetaContainer m_productContentContainer;

    protected override void OnObjectChanged()
    {
        base.OnObjectChanged();

        var product = GetObject();
        if(product == null)
            return;

        if(m_productContentContainer != null)
            m_productContentContainer.Add(product.Content);
    }
}
