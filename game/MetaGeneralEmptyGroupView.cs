/*
 * Toggles two object groups by the object's Count: zero or below activates the empty group, and
 * above zero activates the other group.
 */
using AM.MetaSystem;
using UnityEngine;
using Utils;
using Helpers = Utils.Helpers;

public class MetaGeneralEmptyGroupView : AM.MetaSystem.MetaView
{
    private readonly MetaProperty<int> m_countProperty = MetaProperties.Count;

    [SerializeField] private GameObject[] m_emptyGroup;
    [SerializeField] private GameObject[] m_notEmptyGroup;
    
    public override bool AcceptsObject(AM.MetaSystem.MetaObject value)
    {
        return true;
    }

    protected override void OnChanged()
    {
        base.OnChanged();

        // Without a Count, both groups keep whatever active state they had before.
        if (HasProperty(m_countProperty))
        {
            var value = GetProperty(m_countProperty);
            
            Helpers.SetActive(m_emptyGroup, value <= 0);
            Helpers.SetActive(m_notEmptyGroup, value > 0);
        }
    }
}
