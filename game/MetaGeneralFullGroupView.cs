/*
 * Toggles a full group and a not-full group by comparing the object's Count with its nullable
 * Limit.
 */
using AM.MetaSystem;
using UnityEngine;
using Utils;
using Helpers = Utils.Helpers;

public class MetaGeneralFullGroupView : AM.MetaSystem.MetaView
{
    private readonly MetaProperty<int> m_countProperty = MetaProperties.Count;
    private readonly MetaProperty<int?> m_limitProperty = MetaProperties.Limit;

    [SerializeField] private GameObject[] m_fullGroup;
    [SerializeField] private GameObject[] m_notFullGroup;
    
    public override bool AcceptsObject(AM.MetaSystem.MetaObject value)
    {
        return true;
    }

    protected override void OnChanged()
    {
        base.OnChanged();

        if (HasProperty(m_countProperty) && HasProperty(m_limitProperty))
        {
            var count = GetProperty(m_countProperty);
            var limit = GetProperty(m_limitProperty);

            // A missing or null limit leaves both groups as they were. A count equal to the limit
            // shows the full group and a count below it shows the other group, while a count above
            // it, such as 6 of 5, deactivates both.
            if (limit != null)
            {
                Helpers.SetActive(m_fullGroup, limit == count);
                Helpers.SetActive(m_notFullGroup, limit > count);
            }
        }
    }
}
