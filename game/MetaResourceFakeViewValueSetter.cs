/*
 * Sets the offset of a linked fake resource view from this view's own object's Count property,
 * negated by default. For example, a Count of 50 makes the fake view show 50 less than the real
 * resource count.
 */
using AM.MetaSystem;
using UnityEngine;
using Utils;

/// <summary>
/// Meta resource fake value setter.
/// </summary>
public class MetaResourceFakeViewValueSetter : MetaView
{
	#region Meta
	[SerializeField]
	private bool m_negateValue = true;

	[SerializeField]
	private MetaResourceFakeView m_metaResourceFakeView;
    #endregion

    //------------------------------------------------------------------------//
    // OVERRIDE METHODS                                                       //
    //------------------------------------------------------------------------//
    /// <inheritdoc />
    public override bool AcceptsObject(MetaObject value)
    {
        // Only objects that carry a Count property are accepted, because OnObjectChanged reads
        // that property.
        return value.HasProperty(MetaProperties.Count);
    }

    /// <see cref="MetaView.OnObjectChanged()"/>
    protected override void OnObjectChanged()
    {
        MetaObject metaObject = GetObject();

        if (metaObject == null || m_metaResourceFakeView == null)
            return;

        m_metaResourceFakeView.AddedValue = (m_negateValue ? -1 : 1) * metaObject.GetProperty<int>(MetaProperties.Count);
    }
}
