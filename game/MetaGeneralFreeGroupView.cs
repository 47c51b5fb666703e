/*
 * Activates the free or the non-free object group from the object's IsFree flag.
 */
using AM.MetaSystem;
using UnityEngine;
using Utils;
using Helpers = Utils.Helpers;

public class MetaGeneralFreeGroupView : AM.MetaSystem.MetaView
{
    private readonly MetaProperty<bool> m_displayedProperty = MetaProperties.IsFree;

    [SerializeField] private GameObject[] m_freeGroup;
    [SerializeField] private GameObject[] m_nonFreeGroup;
    
    public override bool AcceptsObject(AM.MetaSystem.MetaObject value)
    {
        return true;
    }

    protected override void OnChanged()
    {
        base.OnChanged();
        
        // A missing flag counts as not free, so both groups are set on every change.
        var value = HasProperty(m_displayedProperty) ? GetProperty(m_displayedProperty) : false;
        
        Helpers.SetActive(m_freeGroup, value);
        Helpers.SetActive(m_nonFreeGroup, !value);
    }
}
