/*
 * Adds to a container every product content except coins resources, and also drops NPC skin
 * contents when showSkinTypeContent is off.
 */
using UnityEngine;
using System.Linq;
using AM.MetaSystem;

using Utils;

using MetaModel;

public class MetaProductContentNonCoinsView : MetaView<MetaProduct>
{
    [SerializeField] MetaContainer m_productContentContainer;
    [SerializeField] bool showSkinTypeContent = true;

    protected override void OnObjectChanged()
    {
        base.OnObjectChanged();

        var product = GetObject();
        if(product == null)
            return;

        // Contents that are not resources have a null type, which differs from Coins, so they are
        // kept.
        var contents = product.Content.Where(cont => (cont.ValueObject as MetaResource)?.Type != MetaResourceType.Coins).ToList();
        if(!showSkinTypeContent)
        {
            contents.RemoveAll(cont => cont.ValueObject is MetaNPCSkin);
        }
        if(m_productContentContainer != null)
            m_productContentContainer.Add(contents);
    }
}
