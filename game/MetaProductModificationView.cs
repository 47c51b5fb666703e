/*
 * Shows a product modification's bonus contents: the first one goes to the single-content view and
 * the whole array is assigned to the container. A modification with a null or empty array leaves
 * both untouched.
 */
using UnityEngine;
using Utils;

using System.Linq;

using AM.MetaSystem;

public class MetaProductModificationView : MetaView<MetaProductModification>
{
    [SerializeField] MetaView m_singleContent;
    [SerializeField] MetaContainer m_contentContainer;

    protected override void OnObjectChanged()
    {
        var obj = GetObject();
        if(obj == null || obj.BonusProductContents == null || obj.BonusProductContents.Length == 0)
            return;

        if(m_singleContent != null)
            m_singleContent.SetMetaViewObject(obj.BonusProductContents.FirstOrDefault());

        if(m_contentContainer != null)
            m_contentContainer.Assign(obj.BonusProductContents);
    }
}
