using AM.MetaSystem;
using MetaModel;
using System.Linq;
using UnityEngine;

/// <summary>
/// View for the product context of the special offer popup green button
/// </summary>
public class MetaSpecialOfferProductContextView : MetaView<MetaOffer>
{
    /// <summary>
    /// Reference to the meta context of the special offer product
    /// </summary>
    [SerializeField]
    private MetaContext m_productContext = default;

    /// <inheritdoc />
    protected override void OnObjectChanged()
    {
        base.OnObjectChanged();
        MetaOffer obj = GetObject();
        if (obj == null || m_productContext == null)
        {
            return;
        }
        // Only the first product is shown; an empty list passes null to the context.
        m_productContext.SetObject(obj.IAPProducts.FirstOrDefault());
    }
}
