/*
 * Sets the image's sprite from the object's glow icon each time the bound object changes.
 */
using AM.LazySystem;
using AM.MetaSystem;
using UnityEngine;
using Utils;
using Helpers = Utils.Helpers;

public class MetaGeneralGlowIconView : AM.MetaSystem.MetaView
{
    [SerializeField] private LazyImage m_image;
    
    public override bool AcceptsObject(AM.MetaSystem.MetaObject value)
    {
        return true;
    }

    protected override void OnObjectChanged()
    {
        base.OnObjectChanged();

        // This runs on object change rather than on property change. Without the property or an
        // assigned image, the sprite is left as it is.
        if (HasProperty(MetaProperties.GlowIcon) && m_image)
        {
            m_image.sprite = GetProperty(MetaProperties.GlowIcon);
        }
    }
}
