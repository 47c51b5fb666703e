using AM.MetaSystem;
using AM.WindowSystem;
using MetaModel;
using UnityEngine;

/// <summary>
/// View that shows an in-app inventory product bundle meta index.
/// </summary>
public class MetaShopSpecialOfferView : MetaView<MetaShopSpecialOffer>
{
    /// <summary>
    /// Reference to the meta context view of the first product
    /// </summary>
    [SerializeField] private MetaContext m_firstProduct = default;

    /// <summary>
    /// Reference to the meta context view of the second product
    /// </summary>
    [SerializeField] private MetaContext m_secondProduct = default;

    protected override void OnObjectChanged()
    {
        var obj = GetObject();

        // Both context slots need a product, so offers with fewer than two products leave the view
        // unchanged.
        if (obj == null || obj.IAPProducts.Length < 2)
            return;


        if (m_firstProduct != null)
            m_firstProduct.SetObject(obj.IAPProducts[0]);

        if (m_secondProduct != null)
            m_secondProduct.SetObject(obj.IAPProducts[1]);


    }
}
