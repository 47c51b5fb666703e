/*
 * Finds the first product content whose value is a coins resource and forwards it to
 * m_coinsContext. It sends either the entry itself or, when m_asResourceLink is set, a link
 * pairing the resource with the entry's value as Count.
 */
using UnityEngine;
using System.Linq;
using AM.MetaSystem;

using Utils;

using MetaModel;

[System.Obsolete("Use MetaProductContentGeneralResourceView instead")]
public class MetaProductContentCoinsView : MetaView<MetaProduct>
{
    [SerializeField] MetaContext m_coinsContext;
    [SerializeField] bool m_asResourceLink = false;

    protected override void OnObjectChanged()
    {
        base.OnObjectChanged();

        var product = GetObject();
        if(product == null || m_coinsContext == null)
            return;

        // Entries whose value is not a MetaResource yield a null type and never match.
        var productContent = product.Content.FirstOrDefault(cont => (cont.ValueObject as MetaResource)?.Type == MetaResourceType.Coins);
        if(productContent == null)
            return;

        if(m_asResourceLink)
        {
            var link = MetaLinkHelpers.CreateSingleMetaLink(productContent.ValueObject, MetaProperties.Count, productContent.Value);
            m_coinsContext.SetLink(link);
        }
        else
        {
            m_coinsContext.SetObject(productContent);
        }
    }
}
