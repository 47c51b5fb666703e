/*
 * Passes the first content entry of the product, of any kind, to m_singleProductContent as its
 * object. An empty content list, a missing product or a missing context leaves it unchanged.
 */
using UnityEngine;
using AM.MetaSystem;

using Utils;

using System.Linq;

using MetaModel;

public class MetaProductSingleContentView : MetaView<MetaProduct>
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
            m_singleProductContent.SetObject(singleContent);
        }
    }
}
