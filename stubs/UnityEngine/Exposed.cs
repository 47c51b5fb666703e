// Stand-in for Unity's exposed references: PropertyName (a name kept as its id, compared by value), ExposedReference<T>
// (a name resolved through a table of references) and IExposedPropertyTable (the table, written by the game).
using System;

namespace UnityEngine
{
	[Serializable]
	public struct PropertyName : IEquatable<PropertyName>
	{
		[SerializeField] internal int id;
		[SerializeField] internal string m_name;

		public PropertyName(string name) { m_name = name; id = string.IsNullOrEmpty(name) ? 0 : StableHash(name); }
		public PropertyName(PropertyName other) { id = other.id; m_name = other.m_name; }
		public PropertyName(int id) { this.id = id; m_name = null; }

		static int StableHash(string s) { unchecked { int h = (int)2166136261; foreach (var c in s) h = (h ^ c) * 16777619; return h == 0 ? 1 : h; } }

		public static bool IsNullOrEmpty(PropertyName prop) { return prop.id == 0; }
		public static implicit operator PropertyName(string name) { return new PropertyName(name); }
		public static implicit operator PropertyName(int id) { return new PropertyName(id); }
		public static bool operator ==(PropertyName lhs, PropertyName rhs) { return lhs.id == rhs.id; }
		public static bool operator !=(PropertyName lhs, PropertyName rhs) { return lhs.id != rhs.id; }
		public bool Equals(PropertyName other) { return id == other.id; }
		public override bool Equals(object other) { return other is PropertyName p && Equals(p); }
		public override int GetHashCode() { return id; }
		public override string ToString() { return m_name ?? ("Unknown:" + id); }
	}

	public interface IExposedPropertyTable
	{
		void SetReferenceValue(PropertyName id, Object value);
		Object GetReferenceValue(PropertyName id, out bool idValid);
		void ClearReferenceValue(PropertyName id);
	}

	[Serializable]
	public struct ExposedReference<T> where T : Object
	{
		[SerializeField] public PropertyName exposedName;
		[SerializeField] public Object defaultValue;

		/// <summary>The table's object under the name if the table has the name, else the default value.</summary>
		public T Resolve(IExposedPropertyTable resolver)
		{
			if (resolver != null)
			{
				var value = resolver.GetReferenceValue(exposedName, out bool valid);
				if (valid) return value as T;
			}
			return defaultValue as T;
		}
	}
}
