using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using AM.SaveSystem;
using UnityEngine;

namespace AM.MetaSystem
{
	/// <summary>
	/// Base of the game's data: an asset (or, when dynamic, an object made at run time) whose MetaID
	/// is its name. Its [MetaData] members are the player's state, saved by the MetaManager. A
	/// MetaProperty reads and writes the public C# property of the same name; setters go through
	/// PropertySetter, which tells the MetaDispatcher, so views and dependencies follow the change.
	/// Hooks found by name (MetaReflection): MetaAwake before the save is loaded, MetaStart after it,
	/// MetaUpdate every frame, and per class the static MetaStaticAwake and MetaStaticStart.
	/// </summary>
	public class MetaObject : ScriptableObject, IMetaObject
	{
		[NonSerialized]
		private MetaObjectCategory m_category = MetaObjectCategory.BuiltIn;

		/// <summary>
		/// Last values of the properties registered with RegisterDependent, so a change is told only
		/// when the re-evaluated value differs.
		/// </summary>
		[NonSerialized]
		private MetaPropertyDictionary m_dependentValues;

		public string MetaID => name;

		public MetaObjectCategory Category
		{
			get => m_category;
			internal set => m_category = value;
		}

		/// <summary>
		/// Made at run time rather than loaded as an asset.
		/// </summary>
		public bool IsDynamic => m_category != MetaObjectCategory.BuiltIn;

		/// <summary>
		/// Runtime objects are left out of the save.
		/// </summary>
		public bool IsSavable => m_category != MetaObjectCategory.Runtime;

		/// <summary>
		/// The player's state: the [MetaData] members.
		/// </summary>
		public virtual bool Serialize(IArchive archive)
		{
			return MetaReflection.Serialize(this, archive);
		}

		/// <summary>
		/// The asset itself, for a dynamic object: the fields Unity serializes, without the [MetaData]
		/// members.
		/// </summary>
		public virtual bool SerializeAsset(IArchive archive)
		{
			return MetaReflection.FindType(this).SerializeAsset(this, archive);
		}

		public bool HasProperty(MetaProperty metaProperty)
		{
			return MetaReflection.FindType(this).FindProperty(metaProperty) != null;
		}

		/// <summary>
		/// default(T) when the object has no such property.
		/// </summary>
		public T GetProperty<T>(MetaProperty<T> metaProperty)
		{
			var property = MetaReflection.FindType(this).FindProperty(metaProperty);
			return property != null ? (T)property.GetValue(this, null) : default(T);
		}

		/// <summary>
		/// False when the object has no such property with a public setter.
		/// </summary>
		public bool SetProperty<T>(MetaProperty<T> metaProperty, T value)
		{
			var property = MetaReflection.FindType(this).FindProperty(metaProperty);
			if (property == null || property.GetSetMethod() == null || !property.PropertyType.IsAssignableFrom(typeof(T)))
			{
				return false;
			}

			property.SetValue(this, value, null);
			return true;
		}

		/// <summary>
		/// Value of the member named by a text key (for example "{Count}" in a localized string); null
		/// when there is none.
		/// </summary>
		public object ResolveKey(string key)
		{
			return MetaReflection.FindType(this).GetMemberValue(this, key);
		}

		/// <summary>
		/// Called by the MetaDispatcher for every change of this object's properties, before any
		/// dependency sees it.
		/// </summary>
		internal void CallOnPropertyChanged(MetaProperty metaProperty, object before, object after)
		{
			OnPropertyChanged(metaProperty, before, after);
		}

		protected virtual void OnPropertyChanged(MetaProperty metaProperty, object before, object after)
		{
		}

		/// <summary>
		/// Stores the value and tells the change under metaProperty. Without one, the change is told
		/// under the name of the property being set: properties are matched by name, so listeners of
		/// MetaProperties.Count hear a Count setter that names none. An equal value changes nothing.
		/// While the dispatcher's events are off, the change is allowed only where the MetaManager
		/// allows it (loading).
		/// </summary>
		/// <returns>True when the value changed.</returns>
		protected bool PropertySetter<T>(ref T field, T value, MetaProperty<T> metaProperty = null, [CallerMemberName] string propertyName = null)
		{
			if (EqualityComparer<T>.Default.Equals(field, value))
			{
				return false;
			}

			if (!MetaDispatcher.Enabled && !MetaDispatcher.AllowPropertyChange)
			{
				MetaManager.Development.LogError("Property change not allowed while meta events are disabled: " + name + "." + propertyName);
				return false;
			}

			if (metaProperty == null && propertyName != null)
			{
				metaProperty = NamedProperty<T>.Get(propertyName);
			}

			var before = field;
			field = value;

			if (MetaDispatcher.PropertySetterOverride != null)
			{
				MetaDispatcher.PropertySetterOverride(this, metaProperty, before, value);
			}
			else
			{
				MetaDispatcher.NotifyPropertyChanged(this, metaProperty, before, value);
			}

			return true;
		}

		/// <summary>
		/// Evaluates a property computed from other objects and keeps the result in its field.
		/// </summary>
		protected T EvaluateDependent<T>(ref T field, Func<T> evaluate)
		{
			field = evaluate();
			return field;
		}

		/// <summary>
		/// Re-evaluates this object's computed property whenever the dependency property of another
		/// object changes, and tells the change of the computed one when its value differs.
		/// </summary>
		protected void RegisterDependent<T>(MetaProperty<T> metaProperty, MetaObject metaObject, MetaProperty dependency)
		{
			if (m_dependentValues == null)
			{
				m_dependentValues = new MetaPropertyDictionary();
			}

			m_dependentValues.SetOrAdd(metaProperty, GetProperty(metaProperty));
			MetaDispatcher.AddObjectPropertyDependency(metaObject, dependency, () => UpdateDependent(metaProperty));
		}

		/// <summary>
		/// One MetaProperty per setter name and value type, for setters that name no MetaProperty.
		/// </summary>
		private static class NamedProperty<T>
		{
			private static readonly Dictionary<string, MetaProperty<T>> s_properties = new Dictionary<string, MetaProperty<T>>();

			public static MetaProperty<T> Get(string propertyName)
			{
				MetaProperty<T> metaProperty;
				if (!s_properties.TryGetValue(propertyName, out metaProperty))
				{
					metaProperty = new MetaProperty<T>(propertyName);
					s_properties.Add(propertyName, metaProperty);
				}

				return metaProperty;
			}
		}

		private void UpdateDependent<T>(MetaProperty<T> metaProperty)
		{
			var before = m_dependentValues.Get(metaProperty);
			var after = GetProperty(metaProperty);
			if (EqualityComparer<T>.Default.Equals(before, after))
			{
				return;
			}

			m_dependentValues.Set(metaProperty, after);
			MetaDispatcher.NotifyPropertyChanged(this, metaProperty, before, after);
		}
	}
}
