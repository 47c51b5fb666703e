// Stand-in for SRF's SRF.Helpers.MethodReference and PropertyReference: a method or property of an object, called or read
// and written through reflection (the options panel's controls hold them).
using System;
using System.Reflection;

namespace SRF.Helpers
{
	public class MethodReference
	{
		readonly object m_target;
		readonly MethodInfo m_method;

		public MethodReference(object target, MethodInfo method)
		{
			m_target = target;
			m_method = method ?? throw new ArgumentNullException(nameof(method));
		}

		/// <summary>Calls the method; an exception it throws comes out as itself.</summary>
		public object Invoke(object[] parameters)
		{
			try { return m_method.Invoke(m_target, parameters); }
			catch (TargetInvocationException e) when (e.InnerException != null)
			{
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				throw;
			}
		}
	}

	public class PropertyReference
	{
		readonly object m_target;
		readonly PropertyInfo m_property;

		public PropertyReference(object target, PropertyInfo property)
		{
			m_target = target;
			m_property = property ?? throw new ArgumentNullException(nameof(property));
		}

		public Type PropertyType { get { return m_property.PropertyType; } }
		public bool CanWrite { get { return m_property.CanWrite && m_property.SetMethod != null && m_property.SetMethod.IsPublic; } }

		public object GetValue() { return m_property.GetValue(m_target); }
		public void SetValue(object value) { m_property.SetValue(m_target, value); }
	}
}
