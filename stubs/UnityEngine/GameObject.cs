// Stand-in for Unity's GameObject: components, hierarchy through its Transform, activation with OnEnable/OnDisable.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0, m_Type1, m_Type2;
		public RequireComponent(Type t) { m_Type0 = t; }
		public RequireComponent(Type t, Type t1) { m_Type0 = t; m_Type1 = t1; }
		public RequireComponent(Type t, Type t1, Type t2) { m_Type0 = t; m_Type1 = t1; m_Type2 = t2; }
	}

	public sealed class GameObject : Object
	{
		[NonSerialized] internal readonly List<Component> m_components = new List<Component>();
		[NonSerialized] internal bool m_activeSelf = true;
		[NonSerialized] internal Transform m_transform;
		[NonSerialized] internal int m_scene;
		/// <summary>A prefab asset: in no scene, its scripts get no messages; Instantiate makes live copies.</summary>
		[NonSerialized] internal bool m_isAsset;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, new Type[0]) { }
		public GameObject(string name, params Type[] components) : this(name, components.Any(t => typeof(RectTransform).IsAssignableFrom(t)), true)
		{
			foreach (var t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
		}
		internal GameObject(string name, bool rect, bool addToScene)
		{
			this.name = name;
			m_transform = rect ? new RectTransform() : new Transform();
			Attach(m_transform);
			EngineLoop.Register(this);
			if (addToScene) EngineLoop.AddRoot(this);
		}

		internal void Attach(Component c) { c.m_gameObject = this; c.name = name; m_components.Add(c); }

		public Transform transform { get { return m_transform; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return m_activeSelf; } }
		public bool activeInHierarchy { get { return !m_destroyed && m_activeSelf && (m_transform.m_parent == null || m_transform.m_parent.gameObject.activeInHierarchy); } }
		public bool active { get { return activeInHierarchy; } set { SetActive(value); } }
		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }
		public bool isStatic { get; set; }
		public Scene scene { get { return new Scene(m_transform.root.gameObject.m_scene); } }
		public override string name { get { return base.name; } set { base.name = value; } }
		public bool CompareTag(string t) { return tag == t; }

		public void SetActive(bool value)
		{
			if (m_activeSelf == value) return;
			m_activeSelf = value;
			EngineLoop.RefreshState(this);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (var req in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
					if (req != null && !typeof(Transform).IsAssignableFrom(req) && GetComponent(req) == null) AddComponent(req);
			var c = (Component)ObjectCloner.CreateInstance(type);
			ObjectCloner.InitSerializedFields(c);
			Attach(c);
			EngineLoop.RefreshState(this);
			return c;
		}

		IEnumerable<Component> Alive() { return m_components.Where(c => !c.m_destroyed); }
		public T GetComponent<T>() { return Alive().OfType<T>().FirstOrDefault(); }
		public Component GetComponent(Type type) { return Alive().FirstOrDefault(type.IsInstanceOfType); }
		public Component GetComponent(string type) { return Alive().FirstOrDefault(c => c.GetType().Name == type); }
		public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
		public T[] GetComponents<T>() { return Alive().OfType<T>().ToArray(); }
		public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(Alive().OfType<T>()); }
		public Component[] GetComponents(Type type) { return Alive().Where(type.IsInstanceOfType).ToArray(); }

		internal IEnumerable<GameObject> SelfAndDescendants(bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) yield break;
			yield return this;
			foreach (var child in m_transform.m_children.ToList())
				foreach (var go in child.gameObject.SelfAndDescendants(includeInactive)) yield return go;
		}
		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }
		public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }
		public Component GetComponentInChildren(Type type, bool includeInactive) { return SelfAndDescendants(includeInactive).Select(g => g.GetComponent(type)).FirstOrDefault(c => c != null); }
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return SelfAndDescendants(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray(); }
		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
		public void GetComponentsInChildren<T>(List<T> results) { GetComponentsInChildren(false, results); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return SelfAndDescendants(includeInactive).SelectMany(g => g.GetComponents(type)).ToArray(); }
		internal IEnumerable<GameObject> SelfAndParents()
		{
			for (var t = m_transform; t != null; t = t.m_parent) yield return t.gameObject;
		}
		public T GetComponentInParent<T>() { return SelfAndParents().Where(g => g.activeInHierarchy).Select(g => g.GetComponent<T>()).FirstOrDefault(c => c != null); }
		public T GetComponentInParent<T>(bool includeInactive) { return SelfAndParents().Where(g => includeInactive || g.activeInHierarchy).Select(g => g.GetComponent<T>()).FirstOrDefault(c => c != null); }
		/// <summary>
		/// Unlike the generic overloads above, this overload also searches inactive parents in this
		/// stub. Unity's GetComponentInParent(Type) skips them.
		/// </summary>
		public Component GetComponentInParent(Type type) { return SelfAndParents().Select(g => g.GetComponent(type)).FirstOrDefault(c => c != null); }
		public T[] GetComponentsInParent<T>(bool includeInactive = false) { return SelfAndParents().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.GetComponents<T>()).ToArray(); }

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			// As in Unity, an inactive object gets no message.
			bool received = false;
			if (activeInHierarchy) foreach (var mb in GetComponents<MonoBehaviour>()) received |= EngineLoop.Send(mb, methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
		public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			// The options argument is ignored in this stub: each object gets the message without
			// needing a receiver, so no error is logged if nothing answers. Unity logs an error
			// under RequireReceiver when no object in the tree has a receiver.
			foreach (var go in SelfAndDescendants(false)) go.SendMessage(methodName, parameter, SendMessageOptions.DontRequireReceiver);
		}
		public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			// The options argument is ignored here too: a message that no object along the parent
			// chain receives logs no error. Unity logs one under RequireReceiver.
			foreach (var go in SelfAndParents()) go.SendMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
		}

		public static GameObject Find(string name)
		{
			if (name.Contains("/"))
			{
				var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
				var root = EngineLoop.AllRoots().FirstOrDefault(g => g.name == parts[0] && g.activeInHierarchy);
				var t = root == null ? null : parts.Length == 1 ? root.transform : root.transform.Find(parts[1]);
				return t != null && t.gameObject.activeInHierarchy ? t.gameObject : null;
			}
			return EngineLoop.AllRoots().SelectMany(g => g.SelfAndDescendants(false)).FirstOrDefault(g => g.name == name);
		}
		public static GameObject FindWithTag(string tag) { return FindGameObjectsWithTag(tag).FirstOrDefault(); }
		public static GameObject FindGameObjectWithTag(string tag) { return FindWithTag(tag); }
		/// <summary>
		/// A tag that is not defined gives an empty array in this stub, unlike Unity, which throws.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag) { return EngineLoop.AllRoots().SelectMany(g => g.SelfAndDescendants(false)).Where(g => g.tag == tag).ToArray(); }
		/// <summary>
		/// Gives a bare object named after the type, with only its Transform. Unity's primitive
		/// also gets a mesh, a renderer and a collider.
		/// </summary>
		public static GameObject CreatePrimitive(PrimitiveType type) { return new GameObject(type.ToString()); }
	}

	public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }
}
