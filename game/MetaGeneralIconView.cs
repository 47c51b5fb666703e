/*
 * Sets the image's sprite from the object's icon each time the bound object changes.
 */
using AM.LazySystem;
using AM.MetaSystem;
using UnityEngine;
using Utils;
using Helpers = Utils.Helpers;

public class MetaGeneralIconView : AM.MetaSystem.MetaView
{
    [SerializeField] private LazyImage m_image;
    
    public override bool AcceptsObject(AM.MetaSystem.MetaObject value)
    {
        return true;
    }

    protected override void OnObjectChanged()
    {
        base.OnObjectChanged();

        // Without the icon property or an assigned image, the current sprite is kept.
        if (HasProperty(MetaProperties.Icon) && m_image)
        {
            m_image.sprite = GetProperty(MetaProperties.Icon);
        }
    }
}
