/*
 * Shows one group of objects and hides the other, depending on the Active property. A missing
 * property counts as inactive, so the inactive group is shown.
 */
using AM.MetaSystem;
using Utils;

public class MetaGeneralActiveGroupView : MetaView
{
    private readonly MetaProperty<bool> m_displayedProperty = MetaProperties.Active;
    
    [UnityEngine.SerializeField] private UnityEngine.GameObject[] m_activeGroup;
    [UnityEngine.SerializeField] private UnityEngine.GameObject[] m_inactiveGroup;
    
    public override bool AcceptsObject(MetaObject value)
    {
        return true;
    }

    protected override void OnChanged()
    {
        base.OnChanged();

        var active = HasProperty(m_displayedProperty) && GetProperty(m_displayedProperty);
        
        Helpers.SetActive(m_activeGroup, active);
        Helpers.SetActive(m_inactiveGroup, !active);
    }
}
