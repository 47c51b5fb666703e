/*
 * Activates the locked or the unlocked object group from the object's Locked flag.
 */
using AM.MetaSystem;
using UnityEngine;
using Utils;
using Helpers = Utils.Helpers;

public class MetaGeneralLockedView : AM.MetaSystem.MetaView
{
    private readonly MetaProperty<bool> m_displayedProperty = MetaProperties.Locked;

    [SerializeField] private GameObject[] m_lockedGroup;
    [SerializeField] private GameObject[] m_unlockedGroup;
    
    public override bool AcceptsObject(AM.MetaSystem.MetaObject value)
    {
        return true;
    }

    protected override void OnChanged()
    {
        base.OnChanged();
        
        // A missing flag counts as unlocked, so both groups are set on every change.
        var value = HasProperty(m_displayedProperty) ? GetProperty(m_displayedProperty) : false;
        
        Helpers.SetActive(m_lockedGroup, value);
        Helpers.SetActive(m_unlockedGroup, !value);
    }
}
