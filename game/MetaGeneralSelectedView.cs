/*
 * Activates the selected or the deselected object group from the object's Selected flag.
 */
using AM.MetaSystem;
using MetaModel;
using UnityEngine;
using Utils;
using Helpers = Utils.Helpers;

public class MetaGeneralSelectedView : AM.MetaSystem.MetaView
{
    private readonly MetaProperty<bool> m_displayedProperty = MetaProperties.Selected;

    [SerializeField] private GameObject[] m_selectedGroup;
    [SerializeField] private GameObject[] m_deselectedGroup;
    
    public override bool AcceptsObject(AM.MetaSystem.MetaObject value)
    {
        return true;
    }

    protected override void OnChanged()
    {
        base.OnChanged();
        
        // A missing flag counts as deselected, so both groups are set on every change.
        var value = HasProperty(m_displayedProperty) ? GetProperty(m_displayedProperty) : false;
        
        Helpers.SetActive(m_selectedGroup, value);
        Helpers.SetActive(m_deselectedGroup, !value);
    }
}
