// Stand-in for Unity's UnityEngine.Object: identity, name, Unity's null rules, Destroy, Instantiate, Find.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

	public class Object
	{
		static int s_nextId;
		[NonSerialized] int m_id = ++s_nextId;
		// An object made without running a constructor (its class has none without arguments) gets its id on first use.
		internal int m_instanceId { get { return m_id != 0 ? m_id : (m_id = ++s_nextId); } }
		[NonSerialized] internal bool m_destroyed;
		[NonSerialized] internal string m_name;

		public virtual string name { get { return m_name ?? ""; } set { m_name = value; } }
		public HideFlags hideFlags { get; set; }
		public int GetInstanceID() { return m_instanceId; }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		static bool IsAlive(Object o) { return !ReferenceEquals(o, null) && !o.m_destroyed; }
		public static implicit operator bool(Object o) { return IsAlive(o); }
		public static bool operator ==(Object a, Object b)
		{
			bool aa = IsAlive(a), ba = IsAlive(b);
			if (!aa && !ba) return true;
			if (aa != ba) return false;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object other) { return other is Object o ? this == o : (other == null && !IsAlive(this)); }
		public override int GetHashCode() { return m_instanceId; }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t) { if (IsAlive(obj)) EngineLoop.ScheduleDestroy(obj, t); }
		public static void DestroyImmediate(Object obj) { if (IsAlive(obj)) EngineLoop.DestroyNow(obj); }
		/// <summary>
		/// The flag is ignored here, so this destroys whatever it is given. In Unity, leaving it
		/// false makes the call refuse to destroy assets.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { DestroyImmediate(obj); }
		public static void DestroyObject(Object obj) { Destroy(obj); }
		public static void DontDestroyOnLoad(Object target)
		{
			var go = target as GameObject ?? (target as Component)?.gameObject;
			// A child object here moves its whole hierarchy, from the root down, to the
			// DontDestroyOnLoad scene. Unity applies this only to root objects and logs a warning
			// for any other object.
			if (go) SceneManagement.SceneManager.MoveToDontDestroyOnLoad(go.transform.root.gameObject);
		}

		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent, false); }
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Instantiate((Object)original, parent, worldPositionStays); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Instantiate((Object)original, position, rotation); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Instantiate((Object)original, position, rotation, parent); }
		public static Object Instantiate(Object original) { return ObjectCloner.Clone(original, null, false, null, null); }
		public static Object Instantiate(Object original, Transform parent) { return ObjectCloner.Clone(original, parent, false, null, null); }
		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) { return ObjectCloner.Clone(original, parent, instantiateInWorldSpace, null, null); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return ObjectCloner.Clone(original, null, true, position, rotation); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) { return ObjectCloner.Clone(original, parent, true, position, rotation); }

		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static T FindObjectOfType<T>(bool includeInactive) where T : Object { return (T)FindObjectOfType(typeof(T), includeInactive); }
		public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }
		public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object { return FindObjectsOfType(typeof(T), includeInactive).Cast<T>().ToArray(); }
		public static Object FindObjectOfType(Type type) { return FindObjectOfType(type, false); }
		public static Object FindObjectOfType(Type type, bool includeInactive) { return EngineLoop.FindObjects(type, includeInactive).FirstOrDefault(); }
		public static Object[] FindObjectsOfType(Type type) { return FindObjectsOfType(type, false); }
		public static Object[] FindObjectsOfType(Type type, bool includeInactive) { return EngineLoop.FindObjects(type, includeInactive).ToArray(); }
	}

	/// <summary>Copies objects like Unity's Instantiate: a GameObject tree with its components' serialized fields, references inside the tree pointing at the clones.</summary>
	internal static class ObjectCloner
	{
		static readonly Assembly s_engine = typeof(Object).Assembly;

		public static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
		{
			if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
			if (original is GameObject || original is Component)
			{
				var go = original as GameObject ?? ((Component)original).gameObject;
				var map = new Dictionary<Object, Object>();
				var clone = CloneTree(go, map);
				clone.name = go.name + "(Clone)";
				foreach (var pair in map.ToList())
					if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, map, 0);
				var t = clone.transform;
				if (parent != null) t.SetParent(parent, false);
				else EngineLoop.AddRoot(clone);
				if (position.HasValue) { t.position = position.Value; t.rotation = rotation.Value; }
				else if (parent != null && worldSpace) { t.position = go.transform.position; t.rotation = go.transform.rotation; }
				EngineLoop.RefreshState(clone);
				return map[original];
			}
			var copy = (Object)CreateInstance(original.GetType());
			CopyFields(original, copy, new Dictionary<Object, Object> { { original, copy } }, 0);
			copy.name = original.name + "(Clone)";
			EngineLoop.Register(copy);
			return copy;
		}

		static GameObject CloneTree(GameObject go, Dictionary<Object, Object> map)
		{
			var clone = new GameObject(go.name, go.transform is RectTransform, false);
			clone.m_activeSelf = go.m_activeSelf; clone.tag = go.tag; clone.layer = go.layer;
			map[go] = clone;
			var st = go.transform; var dt = clone.transform;
			dt.m_localPosition = st.m_localPosition; dt.m_localRotation = st.m_localRotation; dt.m_localScale = st.m_localScale;
			if (st is RectTransform sr) ((RectTransform)dt).CopyFrom(sr);
			map[st] = dt;
			foreach (var c in go.m_components)
			{
				if (c is Transform || c.m_destroyed) continue;
				var cc = (Component)CreateInstance(c.GetType());
				if (c is Behaviour b) ((Behaviour)cc).m_enabled = b.m_enabled;
				clone.Attach(cc);
				map[c] = cc;
			}
			foreach (var child in st.m_children.ToList())
				CloneTree(child.gameObject, map).transform.SetParentRaw(dt);
			return clone;
		}

		/// <summary>Like Unity's serializer on a new object: serialized fields of strings, lists, arrays and [Serializable] classes are never null.</summary>
		internal static void InitSerializedFields(object obj, int depth = 0)
		{
			for (var t = obj.GetType(); t != null && t != typeof(Object) && t != typeof(object) && t.Assembly != s_engine; t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly || f.GetValue(obj) != null) continue;
					if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
					var ft = f.FieldType;
					if (ft == typeof(string)) f.SetValue(obj, "");
					else if (ft.IsArray && ft.GetArrayRank() == 1) f.SetValue(obj, Array.CreateInstance(ft.GetElementType(), 0));
					else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(obj, Activator.CreateInstance(ft));
					else if (ft.IsClass && !ft.IsAbstract && ft.IsSerializable && !typeof(Object).IsAssignableFrom(ft) && !typeof(Delegate).IsAssignableFrom(ft) && depth < 7 && !(ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(Dictionary<,>)))
					{
						var v = CreateInstance(ft);
						InitSerializedFields(v, depth + 1);
						f.SetValue(obj, v);
					}
				}
		}

		internal static object CreateInstance(Type type)
		{
			try { return Activator.CreateInstance(type, true); }
			catch (MissingMethodException) { return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type); }
		}

		static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
		{
			for (var t = src.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
			{
				bool engine = t.Assembly == s_engine;
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly) continue;
					if (!engine && !f.IsPublic && !f.IsDefined(typeof(SerializeField), false) && !f.IsDefined(typeof(SerializeReference), false)) continue;
					if (CloneValue(f.GetValue(src), f.FieldType, map, depth, out var v)) f.SetValue(dst, v);
				}
			}
		}

		static bool CloneValue(object v, Type declared, Dictionary<Object, Object> map, int depth, out object result)
		{
			result = v;
			if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum) return true;
			if (v is Object o) { if (map.TryGetValue(o, out var c)) result = c; return true; }
			if (v is Delegate) return false;
			var type = v.GetType();
			// Structs are copied whole, so an Object reference inside a struct still points at the
			// original rather than at its clone. Unity's Instantiate remaps references inside
			// serializable structs as well.
			if (type.IsValueType) return true;
			if (depth > 10) return false;
			if (v is Array arr)
			{
				var na = Array.CreateInstance(type.GetElementType(), arr.Length);
				for (int i = 0; i < arr.Length; i++) if (CloneValue(arr.GetValue(i), type.GetElementType(), map, depth + 1, out var e)) na.SetValue(e, i);
				result = na; return true;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				var nl = (IList)Activator.CreateInstance(type);
				foreach (var item in (IList)v) { CloneValue(item, null, map, depth + 1, out var e); nl.Add(e); }
				result = nl; return true;
			}
			if (!type.IsSerializable && type.Assembly != s_engine) return false;
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>)) return false;
			var copy = CreateInstance(type);
			CopyFields(v, copy, map, depth + 1);
			result = copy; return true;
		}
	}
}
