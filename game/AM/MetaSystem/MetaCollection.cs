using System;
using System.Collections.Generic;
using System.Linq;
using AM.SaveSystem;
using UnityEngine;

namespace AM.MetaSystem
{
	/// <summary>
	/// Custom collection class that supports searches by meta ID.
	/// </summary>
	public class MetaCollection : IReferenceResolver, ISavable
	{
		/// <summary>
		/// Serialize accepts formats from Initial up to SaveFormatVersion. Raising
		/// SaveFormatVersion requires keeping the older read paths.
		/// </summary>
		internal static readonly ArchiveVersion SaveFormatVersion_Initial = new ArchiveVersion(1, 0, 0);
		internal static readonly ArchiveVersion SaveFormatVersion_DynamicAsDictionary = new ArchiveVersion(1, 1, 0);
		internal static readonly ArchiveVersion SaveFormatVersion = SaveFormatVersion_DynamicAsDictionary;

		/// <summary>
		/// Returns a meta object by its unique meta ID (MetaID).
		/// </summary>
		/// <param name="metaID">The unique ID of the meta object.</param>
		/// <returns>Retrieved object.</returns>
		public MetaObject FindObject(string metaID)
		{
			// A linear search that returns the first match, so with duplicate MetaIDs the earliest
			// added object wins. Returns null when nothing matches.
			return m_allObjects.FirstOrDefault(o => o.MetaID == metaID);
		}

		/// <summary>
		/// Returns list of objects matching specified meta type.
		/// </summary>
		/// <typeparam name="T">Type of meta object to retrieve.</typeparam>
		/// <returns>List of objects.</returns>
		public IList<T> FindObjects<T>() where T : MetaObject
		{
			return m_allObjects.OfType<T>().ToList();
		}

		/// <summary>
		/// Returns a meta component by its meta ID (MetaID).
		/// </summary>
		/// <param name="metaID">The unique ID of the meta object.</param>
		public IMetaComponent FindComponent(string metaID)
		{
			return m_allComponents.FirstOrDefault(c => c.MetaID == metaID);
		}

		/// <summary>
		/// Will fire when dynamic meta objects are loaded from save file.
		/// </summary>
		public event Action LoadedDynamic;

		/// <summary>
		/// Returns all meta objects in the collection.
		/// </summary>
		public IList<MetaObject> AllObjects => m_allObjects;

		/// <summary>
		/// Returns all meta components in the collection.
		/// </summary>
		public IList<IMetaComponent> AllComponents => m_allComponents;

		/// <summary>
		/// Returns all dynamic meta objects in the collection.
		/// </summary>
		public IList<MetaObject> DynamicObjects => m_dynamicObjects;

		private readonly List<IMetaComponent> m_allComponents = new List<IMetaComponent>();
		private readonly List<MetaObject> m_allObjects = new List<MetaObject>();
		private readonly List<MetaObject> m_dynamicObjects = new List<MetaObject>();

		private List<ComponentProxy> m_saveComponents = new List<ComponentProxy>();
		private List<ObjectProxy> m_saveData = new List<ObjectProxy>();
		private Dictionary<string, DynamicObjectProxy> m_saveDynamic = new Dictionary<string, DynamicObjectProxy>();

		/// <summary>
		/// Empties the collection.
		/// </summary>
		public void Clear()
		{
			m_allComponents.Clear();
			m_allObjects.Clear();
			m_dynamicObjects.Clear();

			m_saveComponents.Clear();
			m_saveData.Clear();
			m_saveDynamic.Clear();
		}

		/// <summary>
		/// Removes a meta object from collection.
		/// </summary>
		/// <param name="metaObject">Meta object to remove.</param>
		public void Rem(MetaObject metaObject)
		{
			// Rem mirrors AddMetaObject's bookkeeping. If the data proxy is not found, FindIndex
			// returns -1 and RemoveAt throws.
			m_allObjects.Remove(metaObject);
			if (metaObject.IsDynamic)
			{
				m_dynamicObjects.Remove(metaObject);
				if (metaObject.IsSavable)
				{
					m_saveDynamic.Remove(metaObject.MetaID);
				}
			}
			if (metaObject.IsSavable && MetaReflection.FindType(metaObject).HasDataMembers)
			{
				m_saveData.RemoveAt(m_saveData.FindIndex(proxy => proxy.Object == metaObject));
			}
		}

		/// <summary>
		/// Appends a meta object to the collection.
		/// </summary>
		/// <param name="metaObject">Object to append.</param>
		public void Add(MetaObject metaObject)
		{
			AddMetaObject(metaObject);
		}

		/// <summary>
		/// Appends a list of meta objects to the collection.
		/// </summary>
		/// <param name="metaObjects">Array of meta objects to add.</param>
		public void Add(MetaObject[] metaObjects)
		{
			for (int i = 0; i < metaObjects.Length; i++)
			{
				Add(metaObjects[i]);
			}
		}

		/// <summary>
		/// Appends a list of meta components to the collection.
		/// </summary>
		/// <param name="components">Array of meta components to add.</param>
		public void Add(IMetaComponent[] components)
		{
			m_allComponents.AddRange(components);
			var saveComponents = (from c in components where MetaReflection.FindType(c).HasDataMembers select new ComponentProxy(c));
			m_saveComponents.AddRange(saveComponents);
		}

		/// <summary>
		/// Objects rebuilt from a save are already keys in m_saveDynamic, so dynamicFromLoad skips
		/// adding them again. Adding them again would throw on the duplicate key.
		/// </summary>
		private void AddMetaObject(MetaObject metaObject, bool dynamicFromLoad = false)
		{
			var metaType = MetaReflection.FindType(metaObject);
			m_allObjects.Add(metaObject);
			if (metaObject.IsDynamic)
			{
				m_dynamicObjects.Add(metaObject);
				if (metaObject.IsSavable && !dynamicFromLoad)
				{
					// Dictionary.Add throws when two savable dynamic objects share a MetaID.
					m_saveDynamic.Add(metaObject.MetaID, new DynamicObjectProxy(metaObject, metaType));
				}
			}
			if (metaObject.IsSavable && metaType.HasDataMembers)
			{
				m_saveData.Add(new ObjectProxy(metaObject, metaType));
			}
		}

		bool ISavable.Serialize(IArchive archive)
		{
			var version = SaveFormatVersion;
			// When writing, this stores the current format. When loading, it overwrites version
			// with the stored one.
			archive.Serialize("_save_format", ref version);

			if (version < SaveFormatVersion_Initial || version > SaveFormatVersion)
			{
				return false;
			}

			// Saves before 1.1.0 stored dynamic objects as a list, each with its own _id. These
			// are turned into the dictionary form, keyed by MetaID.
			var fromLegacySave = version < SaveFormatVersion_DynamicAsDictionary;
			if (fromLegacySave && archive.IsLoading)
			{
				var list = new List<LegacyDynamicObjectProxy>();
				archive.Serialize("dynamic", ref list);
				foreach (var legacyProxy in list)
				{
					m_saveDynamic.Add(legacyProxy.Object.MetaID, new DynamicObjectProxy(legacyProxy.Object, legacyProxy.MetaType));
				}
			}
			else
			{
				archive.Serialize("dynamic", ref m_saveDynamic);
			}

			if (archive.IsLoading)
			{
				// The entries are copied first because AddMetaObject runs while the dictionary is
				// being iterated.
				var dynamics = m_saveDynamic.ToArray();
				foreach (var pair in dynamics)
				{
					var metaObject = pair.Value.Object;
					// The dictionary key restores the object name that DynamicObjectProxy spawned
					// with a placeholder.
					metaObject.name = pair.Key;
					AddMetaObject(metaObject, dynamicFromLoad: true);
				}
				// Fires before components and data are read, so handlers only see the dynamic
				// objects.
				LoadedDynamic?.Invoke();
			}

			// Dynamic objects must be added before this point, because data entries and references
			// resolve by MetaID through FindObject.
			archive.Serialize("components", ref m_saveComponents, c => c.MetaID);
			archive.Serialize("data", ref m_saveData, p => p.MetaID);

			// Clears the context set by ObjectProxy so it does not leak past this archive.
			MetaDispatcher.CurrentSerializingObject = null;
			MetaDispatcher.CurrentSerializingType = null;
			return true;
		}

		object IReferenceResolver.KeyToReference(string key)
		{
			return FindObject(key);
		}

		/// <summary>
		/// Returns null for anything that is not a MetaObject.
		/// </summary>
		string IReferenceResolver.ReferenceToKey(object obj)
		{
			var mo = obj as MetaObject;
			return mo != null ? mo.MetaID : null;
		}

		private struct ObjectProxy : ISavable
		{
			public MetaObject Object { get; }
			public MetaReflection.Type MetaType { get; }

			public string MetaID => Object.MetaID;

			public ObjectProxy(MetaObject metaObject, MetaReflection.Type metaType)
			{
				Object = metaObject;
				MetaType = metaType;
			}

			public bool Serialize(IArchive archive)
			{
				MetaDispatcher.CurrentSerializingObject = Object;
				MetaDispatcher.CurrentSerializingType = MetaType;

				Object.Serialize(archive);
				return true;
			}
		}

		private struct ComponentProxy : ISavable
		{
			public IMetaComponent Component { get; }

			public string MetaID => Component.MetaID;

			public ComponentProxy(IMetaComponent metaComponent)
			{
				Component = metaComponent;
			}

			public bool Serialize(IArchive archive)
			{
				return ((ISavable)Component).Serialize(archive);
			}
		}

		private struct DynamicObjectProxy : ISavable
		{
			public MetaObject Object { get; private set; }
			public MetaReflection.Type MetaType { get; private set; }

			private const string TypeKey = "_type";

			public DynamicObjectProxy(MetaObject metaObject, MetaReflection.Type metaType)
			{
				Object = metaObject;
				MetaType = metaType;
			}

			public bool Serialize(IArchive archive)
			{
				if (archive.IsLoading)
				{
					string metaTypeName = null;
					archive.Serialize(TypeKey, ref metaTypeName);
					MetaType = MetaReflection.FindType(metaTypeName);
					// The type name must be read before the object can be spawned. The placeholder
					// name is later replaced by the dictionary key.
					Object = MetaType.Spawn("mock", MetaObjectCategory.Persistent);
				}
				else
				{
					var metaTypeName = MetaType.Name;
					archive.Serialize(TypeKey, ref metaTypeName);
				}

				return Object.SerializeAsset(archive);
			}
		}

		private struct LegacyDynamicObjectProxy : ISavable
		{
			public MetaObject Object { get; private set; }
			public MetaReflection.Type MetaType { get; private set; }

			private const string IDKey = "_id";
			private const string TypeKey = "_type";

			public bool Serialize(IArchive archive)
			{
				if (archive.IsLoading)
				{
					string metaID = null;
					string metaTypeName = null;
					archive.Serialize(IDKey, ref metaID);
					archive.Serialize(TypeKey, ref metaTypeName);
					MetaType = MetaReflection.FindType(metaTypeName);
					Object = MetaType.Spawn(metaID, MetaObjectCategory.Persistent);
				}
				Object.SerializeAsset(archive);
				return true;
			}
		}
	}
}
