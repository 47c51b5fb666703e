/*
 * Groups collectable meta objects by collection type and tracks whether a collection is locked. A
 * static pass finds every concrete MetaObject type implementing ICollectable and caches all
 * matching objects from the meta manager. Each collection's MetaStart then keeps those whose
 * Collection equals its own type, so the static pass must run before any MetaStart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AM;
using AM.LazySystem;
using AM.LocaleSystem;
using AM.MetaSystem;
using AM.Utils;
using AM.Workbook;
using JetBrains.Annotations;
using PlayFab;
using Sirenix.OdinInspector;
using UnityEngine;
[WorkbookLoad("Collection")]
[WorkbookAssetPath("Collection")]
public class MetaCollection : MetaObject, ILockable
{
	[SerializeField] private CollectionType m_collectionType;
	[SerializeField] private LazySprite m_icon;
	[SerializeField] private LocaleString m_displayName;
	
	[MetaData(true)] private bool m_locked = true;
	[MetaData(false)] private bool m_everUnlocked = false;

	public LazySprite Icon => m_icon;
	
	public string DisplayName => m_displayName;

	public CollectionType Type => m_collectionType;

	public bool EverUnlocked => m_everUnlocked;

	public bool Locked
	{
		get => m_locked;
		// Unlocking also sets m_everUnlocked, which this class never clears, so EverUnlocked stays
		// true after a later relock.
		set
		{
			if (!value)
			{
				m_everUnlocked = true;
			}
			PropertySetter(ref m_locked, value, MetaProperties.Locked);
		}
	}

	public bool LockedSaved
	{
		set => Locked = value;
	}

	public enum CollectionType
	{
		Default = 0,
		Winter,
	}

	[ShowInInspector]
	List<ICollectable> m_content;

	static List<ICollectable> s_collectableObjs;

	[UsedImplicitly]
	protected static void MetaStaticAwake()
	{
		// Only exact type matches are taken, but since every concrete collectable type is listed,
		// each object is found once under its own type.
		var collectableTypes = Assembly.GetAssembly(typeof(MetaModel.MetaDecorationVariant))
			.GetTypes().Where(myType => myType.IsClass && !myType.IsAbstract && myType.IsSubclassOf(typeof(MetaObject)) &&
			                            typeof(ICollectable).IsAssignableFrom(myType));

		s_collectableObjs = new List<ICollectable>();
		foreach (var collectableType in collectableTypes)
		{
			s_collectableObjs.AddRange(Singleton<MetaManager>.EarlyInstance.MetaCollection.AllObjects
				.Where(obj => obj.GetType() == collectableType).Select(obj => obj as ICollectable));
		}
	}

	[UsedImplicitly]
	void MetaStart()
	{
		m_content = new List<ICollectable>();
		m_content.AddRange(s_collectableObjs.Where(coll => coll?.Collection == m_collectionType));

		//temporary solution for default collection unlock
		if (m_collectionType == CollectionType.Default && m_locked)
		{
			// Writes the field directly, so unlike the Locked setter it raises no property change
			// and leaves m_everUnlocked unset.
			m_locked = false;
		}
	}
}
