// Stand-in for SRDebugger's SRDebugger.UI.Controls.OptionsControlBase and DataBoundControl: the bases of the options
// panel's controls (the game's own ActionControl and ArrayControl derive from them). A data-bound control is bound to a
// property, reads it on Refresh and hands a changed value to OnValueUpdated; UpdateValue writes the property.
using System;
using SRF.Helpers;
using UnityEngine;

namespace SRDebugger.UI.Controls
{
	public abstract class OptionsControlBase : MonoBehaviour
	{
		protected virtual void Start() { }
	}

	public abstract class DataBoundControl : OptionsControlBase
	{
		object m_previousValue;
		bool m_hasValue;

		public PropertyReference Property { get; private set; }
		public bool IsReadOnly { get; private set; }

		/// <summary>Binds the control to a property (as the options panel does when it builds the control).</summary>
		public void Bind(string propertyName, PropertyReference property)
		{
			Property = property;
			IsReadOnly = !property.CanWrite;
			m_hasValue = false;
			OnBind(propertyName, property.PropertyType);
			Refresh();
		}

		/// <summary>Reads the bound property; a value that differs from the last one read goes to OnValueUpdated.</summary>
		public void Refresh()
		{
			if (Property == null) return;
			var value = Property.GetValue();
			if (m_hasValue && Equals(value, m_previousValue)) return;
			m_previousValue = value;
			m_hasValue = true;
			OnValueUpdated(value);
		}

		/// <summary>Writes a value to the bound property (nothing when it is read-only).</summary>
		protected void UpdateValue(object newValue)
		{
			if (Property == null || IsReadOnly) return;
			Property.SetValue(newValue);
		}

		protected virtual void OnBind(string propertyName, Type t) { }
		protected abstract void OnValueUpdated(object newValue);
		public abstract bool CanBind(Type type, bool isReadOnly);
	}
}
