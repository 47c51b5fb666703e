using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AM.SaveSystem;
using UnityEngine;

namespace AM.MetaSystem
{
	/// <summary>
	/// What the meta system reads from a meta object or meta component type, found once per type and
	/// kept: the [MetaData] members it saves (with their [MetaDataSerializedAs] old names and defaults),
	/// the C# properties that MetaProperty names resolve to, and the Meta* hooks, found by name like
	/// Unity's messages.
	/// </summary>
	public static class MetaReflection
	{
		private const BindingFlags DeclaredInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		private const BindingFlags DeclaredStatic = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		private static readonly Dictionary<System.Type, Type> s_types = new Dictionary<System.Type, Type>();

		public static Type FindType(object obj)
		{
			return obj == null ? null : FindType(obj.GetType());
		}

		/// <summary>
		/// Looks a type up by the Name it was saved under (its full name). Null when no loaded assembly
		/// has it.
		/// </summary>
		public static Type FindType(string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				return null;
			}

			foreach (var type in s_types.Values)
			{
				if (type.Name == name)
				{
					return type;
				}
			}

			foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				var systemType = assembly.GetType(name);
				if (systemType != null)
				{
					return FindType(systemType);
				}
			}

			return null;
		}

		internal static Type FindType(System.Type systemType)
		{
			Type type;
			if (!s_types.TryGetValue(systemType, out type))
			{
				type = new Type(systemType);
				s_types.Add(systemType, type);
			}

			return type;
		}

		/// <summary>
		/// Writes or reads the object's [MetaData] members, each under its field or property name.
		/// </summary>
		public static bool Serialize(object obj, IArchive archive)
		{
			return FindType(obj).Serialize(obj, archive);
		}

		public sealed class Type
		{
			private readonly System.Type m_systemType;
			private readonly DataMember[] m_dataMembers;
			private readonly Dictionary<string, PropertyInfo> m_properties = new Dictionary<string, PropertyInfo>();
			private FieldInfo[] m_assetFields;
			private MethodInfo m_awake;
			private MethodInfo m_start;
			private MethodInfo m_update;
			private MethodInfo[] m_staticAwakes;
			private MethodInfo[] m_staticStarts;

			/// <summary>
			/// The full type name, under which dynamic objects are saved.
			/// </summary>
			public string Name => m_systemType.FullName;

			public System.Type SystemType => m_systemType;

			public bool HasDataMembers => m_dataMembers.Length > 0;

			internal bool HasUpdate => m_update != null;

			internal Type(System.Type systemType)
			{
				m_systemType = systemType;
				m_dataMembers = FindDataMembers(systemType);

				if (typeof(MetaObject).IsAssignableFrom(systemType))
				{
					m_awake = FindHook(systemType, "MetaAwake");
					m_start = FindHook(systemType, "MetaStart");
					m_update = FindHook(systemType, "MetaUpdate");
					m_staticAwakes = FindStaticHooks(systemType, "MetaStaticAwake");
					m_staticStarts = FindStaticHooks(systemType, "MetaStaticStart");
				}
				else
				{
					m_staticAwakes = m_staticStarts = new MethodInfo[0];
				}
			}

			/// <summary>
			/// Creates a dynamic meta object of this type, named by its MetaID, with its [MetaData]
			/// defaults set and MetaAwake called.
			/// </summary>
			public MetaObject Spawn(string name, MetaObjectCategory category)
			{
				var metaObject = (MetaObject)ScriptableObject.CreateInstance(m_systemType);
				metaObject.name = name;
				metaObject.Category = category;
				ResetData(metaObject);
				CallAwake(metaObject);
				MetaDispatcher.NotifyObjectCreated(metaObject);
				return metaObject;
			}

			internal bool Serialize(object obj, IArchive archive)
			{
				foreach (var member in m_dataMembers)
				{
					var value = member.GetValue(obj);
					var found = archive.Serialize(member.Name, ref value, member.ValueType);
					// A member renamed since the save was written is read under its old name.
					if (!found && archive.IsLoading && member.OldName != null)
					{
						found = archive.Serialize(member.OldName, ref value, member.ValueType);
					}

					if (found && archive.IsLoading && (value != null || !member.ValueType.IsValueType || Nullable.GetUnderlyingType(member.ValueType) != null))
					{
						member.SetValue(obj, value);
					}
				}

				return true;
			}

			/// <summary>
			/// Writes or reads the fields Unity serializes for the asset (public or [SerializeField]),
			/// leaving out the [MetaData] members, which are saved with the object's data.
			/// </summary>
			internal bool SerializeAsset(object obj, IArchive archive)
			{
				if (m_assetFields == null)
				{
					m_assetFields = FindAssetFields(m_systemType);
				}

				foreach (var field in m_assetFields)
				{
					var value = field.GetValue(obj);
					if (archive.Serialize(field.Name, ref value, field.FieldType) && archive.IsLoading)
					{
						field.SetValue(obj, value);
					}
				}

				return true;
			}

			/// <summary>
			/// Sets every [MetaData] member that names a default to it, as a new game starts.
			/// </summary>
			internal void ResetData(object obj)
			{
				foreach (var member in m_dataMembers)
				{
					if (member.Attribute.DefaultValue != null)
					{
						member.SetValue(obj, member.DefaultValue());
					}
				}
			}

			/// <summary>
			/// The public readable property that a MetaProperty names on this type, or null when there is
			/// none or its value is not of the property's type.
			/// </summary>
			internal PropertyInfo FindProperty(MetaProperty metaProperty)
			{
				var property = FindProperty(metaProperty.Name);
				if (property == null || !metaProperty.UnderlyingType.IsAssignableFrom(property.PropertyType))
				{
					return null;
				}

				return property;
			}

			/// <summary>
			/// Value of the public property, or else public field, of that name; null when there is none.
			/// </summary>
			internal object GetMemberValue(object obj, string name)
			{
				var property = FindProperty(name);
				if (property != null)
				{
					return property.GetValue(obj, null);
				}

				var field = m_systemType.GetField(name, BindingFlags.Instance | BindingFlags.Public);
				return field != null ? field.GetValue(obj) : null;
			}

			internal void CallAwake(MetaObject metaObject)
			{
				Call(m_awake, metaObject);
			}

			internal void CallStart(MetaObject metaObject)
			{
				Call(m_start, metaObject);
			}

			internal void CallUpdate(MetaObject metaObject)
			{
				Call(m_update, metaObject);
			}

			internal IEnumerable<MethodInfo> StaticAwakeHooks => m_staticAwakes;
			internal IEnumerable<MethodInfo> StaticStartHooks => m_staticStarts;

			internal static void Call(MethodInfo method, MetaObject metaObject)
			{
				if (method == null)
				{
					return;
				}

				try
				{
					method.Invoke(metaObject, null);
				}
				catch (TargetInvocationException e)
				{
					Debug.LogException(e.InnerException, metaObject);
				}
			}

			private PropertyInfo FindProperty(string name)
			{
				PropertyInfo property;
				if (!m_properties.TryGetValue(name, out property))
				{
					// The most derived declaration wins, so a property hidden with "new" resolves to the
					// subclass's one.
					for (var type = m_systemType; type != null && property == null; type = type.BaseType)
					{
						property = type.GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);
						if (property != null && (property.GetGetMethod() == null || property.GetIndexParameters().Length > 0))
						{
							property = null;
						}
					}

					m_properties.Add(name, property);
				}

				return property;
			}

			/// <summary>
			/// Like a Unity message, the most derived declaration is the one called; it calls its base
			/// itself when it wants to.
			/// </summary>
			private static MethodInfo FindHook(System.Type systemType, string name)
			{
				for (var type = systemType; type != null && type != typeof(MetaObject); type = type.BaseType)
				{
					var method = type.GetMethod(name, DeclaredInstance, null, System.Type.EmptyTypes, null);
					if (method != null)
					{
						return method;
					}
				}

				return null;
			}

			/// <summary>
			/// Static hooks belong to the class declaring them: each class up the hierarchy has its own.
			/// </summary>
			private static MethodInfo[] FindStaticHooks(System.Type systemType, string name)
			{
				var hooks = new List<MethodInfo>();
				for (var type = systemType; type != null && type != typeof(MetaObject); type = type.BaseType)
				{
					var method = type.GetMethod(name, DeclaredStatic, null, System.Type.EmptyTypes, null);
					if (method != null)
					{
						hooks.Insert(0, method);
					}
				}

				return hooks.ToArray();
			}

			private static DataMember[] FindDataMembers(System.Type systemType)
			{
				var members = new List<DataMember>();
				for (var type = systemType; type != null && type != typeof(object); type = type.BaseType)
				{
					var declared = type.GetFields(DeclaredInstance).Cast<MemberInfo>().Concat(type.GetProperties(DeclaredInstance));
					foreach (var member in declared)
					{
						var attribute = member.GetCustomAttribute<MetaDataAttribute>();
						if (attribute != null)
						{
							members.Add(new DataMember(member, attribute, member.GetCustomAttribute<MetaDataSerializedAsAttribute>()));
						}
					}
				}

				return members.ToArray();
			}

			private static FieldInfo[] FindAssetFields(System.Type systemType)
			{
				var fields = new List<FieldInfo>();
				for (var type = systemType; type != null && type != typeof(MetaObject) && type != typeof(ScriptableObject); type = type.BaseType)
				{
					fields.InsertRange(0, type.GetFields(DeclaredInstance).Where(f =>
						(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) &&
						!f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly && !f.IsDefined(typeof(MetaDataAttribute), false)));
				}

				return fields.ToArray();
			}
		}

		private sealed class DataMember
		{
			private readonly FieldInfo m_field;
			private readonly PropertyInfo m_property;

			public string Name { get; }
			public string OldName { get; }
			public System.Type ValueType { get; }
			public MetaDataAttribute Attribute { get; }

			public DataMember(MemberInfo member, MetaDataAttribute attribute, MetaDataSerializedAsAttribute serializedAs)
			{
				m_field = member as FieldInfo;
				m_property = member as PropertyInfo;
				Name = member.Name;
				OldName = serializedAs != null ? serializedAs.OldName : null;
				ValueType = m_field != null ? m_field.FieldType : m_property.PropertyType;
				Attribute = attribute;
			}

			public object GetValue(object obj)
			{
				return m_field != null ? m_field.GetValue(obj) : m_property.GetValue(obj, null);
			}

			public void SetValue(object obj, object value)
			{
				if (m_field != null)
				{
					m_field.SetValue(obj, value);
				}
				else
				{
					m_property.SetValue(obj, value, null);
				}
			}

			/// <summary>
			/// The attribute's default as the member's type; for an array, Count elements of it.
			/// </summary>
			public object DefaultValue()
			{
				if (ValueType.IsArray)
				{
					var array = Array.CreateInstance(ValueType.GetElementType(), Attribute.Count);
					for (var i = 0; i < array.Length; i++)
					{
						array.SetValue(Convert(Attribute.DefaultValue, ValueType.GetElementType()), i);
					}

					return array;
				}

				return Convert(Attribute.DefaultValue, ValueType);
			}

			private static object Convert(object value, System.Type type)
			{
				var target = Nullable.GetUnderlyingType(type) ?? type;
				if (target.IsInstanceOfType(value))
				{
					return value;
				}

				if (target.IsEnum)
				{
					return Enum.ToObject(target, value);
				}

				return System.Convert.ChangeType(value, target);
			}
		}
	}
}
