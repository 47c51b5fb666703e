/*
 * Takes only the first content entry of the product. If its value is a MetaResource,
 * m_singleProductContent gets a link of that resource with the entry's value as Count. A first
 * entry that is not a resource leaves the context unchanged, even when later entries are
 * resources.
 */
using UnityEngine;
using AM.MetaSystem;
using Utils;

using System.Linq;

using MetaModel;

public class MetaProductSingleContentAsResourceView : MetaView<MetaProduct>
{
    [SerializeField] MetaContext m_singleProductContent;

    protected override void OnObjectChanged()
    {
        base.OnObjectChanged();

        var product = GetObject();
        if(product == null)
            return;

        if(m_singleProductContent != null)
        {
            var singleContent = product.Content.FirstOrDefault();
            if(singleContent == null)
                return;
            var res = singleContent.ValueObject as MetaResource;
            if(res == null)
                return;

            var link = MetaLinkHelpers.CreateSingleMetaLink(res, MetaProperties.Count, singleContent.Value);
            m_singleProductContent.SetLink(link);
        }
    }
}
