/*
 * Shows a product's cost by giving m_costResourceContext a single link. The link pairs the
 * product's CostResource with its ClaimCost as the Count property and is rebuilt on every product
 * change.
 */
using UnityEngine;
using AM.MetaSystem;

using Utils;

using MetaModel;

public class MetaProductCostResourceView : MetaView<MetaProduct>
{
    [SerializeField] MetaContext m_costResourceContext;

    protected override void OnObjectChanged()
    {
        base.OnObjectChanged();

        var product = GetObject();
        if(product == null)
            return;

        if(m_costResourceContext != null)
        {
            var link = MetaLinkHelpers.CreateSingleMetaLink(product.CostResource, MetaProperties.Count, product.ClaimCost);
            m_costResourceContext.SetLink(link);
        }
    }
}
