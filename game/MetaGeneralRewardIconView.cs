/*
 * Sets the image's sprite from the object's reward icon when the bound object changes, and can
 * hide the image on request.
 */
using AM.LazySystem;
using AM.MetaSystem;
using UnityEngine;
using Utils;
using Helpers = Utils.Helpers;

public class MetaGeneralRewardIconView : AM.MetaSystem.MetaView
{
    [SerializeField] private LazyImage m_image;
    
    public override bool AcceptsObject(AM.MetaSystem.MetaObject value)
    {
        return true;
    }

    protected override void OnObjectChanged()
    {
        base.OnObjectChanged();

        if (HasProperty(MetaProperties.RewardIcon) && m_image)
        {
            m_image.sprite = GetProperty(MetaProperties.RewardIcon);
        }
    }

    /// <summary>
    /// Deactivates the image's game object, and nothing in this view activates it again.
    /// </summary>
    public void HideIcon()
    {
        Utils.Helpers.SetActiveGameObject(m_image, false);
    }
}
