/*
 * A countable game resource with a display name, icon, type, initial count and optional limit set
 * in the inspector. MetaAwake sets Count to the initial count, and subclasses extend that setup.
 * Count and Spent are tagged for the meta system under the names "_count" and "_spent".
 */
using UnityEngine;
using JetBrains.Annotations;
using System;
using AM.LazySystem;
using AM.LocaleSystem;
using AM.MetaSystem;
using AM.Workbook;
using Sirenix.OdinInspector;

namespace MetaModel
{
    [WorkbookLoad("Resources")]
    [WorkbookAssetPath("Res")]
    public class MetaResource : MetaObject
    {
	    [SerializeField]
	    private LocaleString m_displayName;
	    [SerializeField]
	    private LazySprite m_icon;
	    [SerializeField, ValidateCount(0, Operators.GreaterOrEqual, null, InfoMessageType.Error)]
	    private int m_initialCount;
	    /// <summary>
	    /// The inspector rejects MetaResourceType.General as a type.
	    /// </summary>
	    [SerializeField, ValidateInput("@m_type != MetaResourceType.General", null, InfoMessageType.Error)]
	    private MetaResourceType m_type;
	    [SerializeField, ValidateCount(0, Operators.GreaterOrEqual, null, InfoMessageType.Error)]
	    private int m_limit;
	    
	    [MetaData, MetaDataSerializedAs("_count")] private int m_count;
	    [MetaData, MetaDataSerializedAs("_spent")] private int m_spent;
	    
	    public string DisplayName => m_displayName.Resolve();
	    public LazySprite Icon => m_icon;
	    public int InitialCount => m_initialCount;
	    public MetaResourceType Type => m_type;
	    /// <summary>
	    /// A limit of 0 means none and gives null; a limit of 5 gives 5.
	    /// </summary>
	    public int? Limit => m_limit != 0 ? (int?) m_limit : null;
	    
	    public int Spent
	    {
		    get => m_spent;
		    // Sets the field directly, without PropertySetter, unlike Count.
		    set => m_spent = value;
	    }

	    public int Count
	    {
		    get => m_count;
		    set => PropertySetter(ref m_count, value);
	    }
	    
	    /// <summary>
	    /// Overrides in MetaPowerUp and MetaTool call this base first, then apply their own
	    /// defaults.
	    /// </summary>
	    [UsedImplicitly]
	    protected virtual void MetaAwake()
	    {
	    	m_count = m_initialCount;
	    }
    }
}
