/*
 * Activates one of two object groups depending on whether the object was ever purchased.
 */
using AM.MetaSystem;
using UnityEngine;
using Utils;
using Helpers = Utils.Helpers;

public class MetaGeneralEverPurchasedView : AM.MetaSystem.MetaView
{
    private readonly MetaProperty<bool> m_displayedProperty = MetaProperties.EverPurchased;

    [SerializeField] private GameObject[] m_everPurchasedGroup;
    [SerializeField] private GameObject[] m_neverPurchasedGroup;
    
    public override bool AcceptsObject(AM.MetaSystem.MetaObject value)
    {
        return true;
    }

    protected override void OnChanged()
    {
        base.OnChanged();
        
        // A missing property counts as never purchased, so both groups are set on every change.
        var value = HasProperty(m_displayedProperty) ? GetProperty(m_displayedProperty) : false;
        
        Helpers.SetActive(m_everPurchasedGroup, value);
        Helpers.SetActive(m_neverPurchasedGroup, !value);
    }
}
