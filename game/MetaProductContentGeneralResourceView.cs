/*
 * Forwards the first product content whose value is a resource of the configured m_resourceType to
 * m_metaContext. It sends either the content entry or, with m_asResourceLink, a link of that
 * resource with the entry's value as Count. Nothing is set when the product, the context or a
 * matching entry is missing.
 */
using UnityEngine;
using System.Linq;
using AM.MetaSystem;

using Utils;

using MetaModel;

public class MetaProductContentGeneralResourceView : MetaView<MetaProduct>
{
    [SerializeField] MetaResourceType m_resourceType;
    [SerializeField] MetaContext m_metaContext;
    [SerializeField] bool m_asResourceLink = false;

    protected override void OnObjectChanged()
    {
        base.OnObjectChanged();

        var product = GetObject();
        if(product == null || m_metaContext == null)
            return;

        var productContent = product.Content.FirstOrDefault(cont => (cont.ValueObject as MetaResource)?.Type == m_resourceType);
        if(productContent == null)
            return;

        if(m_asResourceLink)
        {
            var link = MetaLinkHelpers.CreateSingleMetaLink(productContent.ValueObject, MetaProperties.Count, productContent.Value);
            m_metaContext.SetLink(link);
        }
        else
        {
            m_metaContext.SetObject(productContent);
        }
    }
}
