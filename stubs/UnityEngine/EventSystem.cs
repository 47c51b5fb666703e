// Stand-in for Unity's EventSystem (UnityEngine.EventSystems): the current event system, the selected object,
// BaseEventData, RaycastResult, BaseRaycaster and ExecuteEvents (calls a handler interface on an object's components).
// The stand-in reads no pointer input and has no raycasters of its own: RaycastAll asks the raycasters present (none
// unless a scene adds some), and whoever drives input calls the handlers, for example through ExecuteEvents.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.EventSystems
{
	public abstract class AbstractEventData
	{
		protected bool m_Used;
		public virtual void Reset() { m_Used = false; }
		public virtual void Use() { m_Used = true; }
		public virtual bool used { get { return m_Used; } }
	}

	public class BaseEventData : AbstractEventData
	{
		readonly EventSystem m_EventSystem;
		public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }
		public BaseInputModule currentInputModule { get { return m_EventSystem != null ? m_EventSystem.currentInputModule : null; } }
		public GameObject selectedObject
		{
			get { return m_EventSystem != null ? m_EventSystem.currentSelectedGameObject : null; }
			set { m_EventSystem?.SetSelectedGameObject(value, this); }
		}
	}

	public struct RaycastResult
	{
		public GameObject gameObject { get; set; }
		public BaseRaycaster module;
		public float distance;
		public float index;
		public int depth;
		public int sortingLayer;
		public int sortingOrder;
		public Vector3 worldPosition;
		public Vector3 worldNormal;
		public Vector2 screenPosition;
		public int displayIndex;
		public bool isValid { get { return module != null && gameObject != null; } }
		public void Clear() { this = default(RaycastResult); }
	}

	public abstract class BaseRaycaster : UIBehaviour
	{
		static readonly List<BaseRaycaster> s_raycasters = new List<BaseRaycaster>();
		internal static IEnumerable<BaseRaycaster> All { get { return s_raycasters.Where(r => r != null && r.IsActive()).ToList(); } }
		public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
		public abstract Camera eventCamera { get; }
		public virtual int sortOrderPriority { get { return int.MinValue; } }
		public virtual int renderOrderPriority { get { return int.MinValue; } }
		protected override void OnEnable() { base.OnEnable(); s_raycasters.Add(this); }
		protected override void OnDisable() { s_raycasters.Remove(this); base.OnDisable(); }
	}

	public abstract class BaseInputModule : UIBehaviour
	{
		public virtual void Process() { }
		public virtual bool IsPointerOverGameObject(int pointerId) { return false; }
	}

	public class EventSystem : UIBehaviour
	{
		static readonly List<EventSystem> s_systems = new List<EventSystem>();
		GameObject m_selected;
		bool m_selecting;

		/// <summary>The event system enabled first (Unity's current one).</summary>
		public static EventSystem current
		{
			get { s_systems.RemoveAll(e => e == null); return s_systems.Count > 0 ? s_systems[0] : null; }
			set { s_systems.Remove(value); if (value != null) s_systems.Insert(0, value); }
		}
		public bool sendNavigationEvents { get; set; } = true;
		public int pixelDragThreshold { get; set; } = 10;
		public GameObject firstSelectedGameObject { get; set; }
		public GameObject currentSelectedGameObject { get { return m_selected; } }
		public BaseInputModule currentInputModule { get { return GetComponent<BaseInputModule>(); } }
		public bool alreadySelecting { get { return m_selecting; } }
		/// <summary>
		/// Always true, unlike Unity, which follows the application's focus.
		/// </summary>
		public bool isFocused { get { return true; } }

		protected override void OnEnable() { base.OnEnable(); s_systems.Add(this); }
		protected override void OnDisable() { s_systems.Remove(this); base.OnDisable(); }

		/// <summary>Selects the object: the old selection gets OnDeselect, the new one OnSelect.</summary>
		public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
		{
			// A call made while a selection is under way returns silently here, unlike Unity,
			// which logs an error before returning.
			if (m_selecting || selected == m_selected) return;
			m_selecting = true;
			try
			{
				var data = pointer ?? new BaseEventData(this);
				if (m_selected != null) ExecuteEvents.Execute<IDeselectHandler>(m_selected, data, (h, d) => h.OnDeselect(d));
				m_selected = selected;
				if (m_selected != null) ExecuteEvents.Execute<ISelectHandler>(m_selected, data, (h, d) => h.OnSelect(d));
			}
			finally { m_selecting = false; }
		}
		public void SetSelectedGameObject(GameObject selected) { SetSelectedGameObject(selected, null); }

		/// <summary>The hits of every active raycaster at the pointer's position, nearest first.</summary>
		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
		{
			raycastResults.Clear();
			foreach (var r in BaseRaycaster.All) r.Raycast(eventData, raycastResults);
			// Ordered by distance alone, unlike Unity, which ranks hits by sort and render order
			// priority, sorting layer, sorting order and depth before distance.
			raycastResults.Sort((a, b) => a.distance.CompareTo(b.distance));
		}
		public bool IsPointerOverGameObject() { return IsPointerOverGameObject(-1); }
		public bool IsPointerOverGameObject(int pointerId) { var m = currentInputModule; return m != null && m.IsPointerOverGameObject(pointerId); }
	}

	public static class ExecuteEvents
	{
		public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

		static T Data<T>(BaseEventData data) where T : class { return data as T; }
		public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, d) => h.OnPointerClick(Data<PointerEventData>(d));
		public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (h, d) => h.OnPointerDown(Data<PointerEventData>(d));
		public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } = (h, d) => h.OnPointerUp(Data<PointerEventData>(d));
		public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get; } = (h, d) => h.OnPointerEnter(Data<PointerEventData>(d));
		public static EventFunction<IPointerExitHandler> pointerExitHandler { get; } = (h, d) => h.OnPointerExit(Data<PointerEventData>(d));
		public static EventFunction<IBeginDragHandler> beginDragHandler { get; } = (h, d) => h.OnBeginDrag(Data<PointerEventData>(d));
		public static EventFunction<IDragHandler> dragHandler { get; } = (h, d) => h.OnDrag(Data<PointerEventData>(d));
		public static EventFunction<IEndDragHandler> endDragHandler { get; } = (h, d) => h.OnEndDrag(Data<PointerEventData>(d));
		public static EventFunction<ISubmitHandler> submitHandler { get; } = (h, d) => h.OnSubmit(d);
		public static EventFunction<ISelectHandler> selectHandler { get; } = (h, d) => h.OnSelect(d);
		public static EventFunction<IDeselectHandler> deselectHandler { get; } = (h, d) => h.OnDeselect(d);

		/// <summary>Calls the handler on each active component of the object that implements it; true if one did.</summary>
		public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
		{
			if (target == null) return false;
			bool handled = false;
			foreach (var c in target.GetComponents<Component>())
			{
				if (!(c is T handler)) continue;
				if (c is Behaviour b && !b.isActiveAndEnabled) continue;
				try { functor(handler, eventData); } catch (Exception e) { Debug.LogException(e); }
				handled = true;
			}
			return handled;
		}
		public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
		{
			for (var t = root != null ? root.transform : null; t != null; t = t.parent)
				if (Execute(t.gameObject, eventData, callbackFunction)) return t.gameObject;
			return null;
		}
		/// <summary>
		/// Any component implementing the interface counts, even a disabled one, unlike Unity,
		/// which counts only the components Execute would call; GetEventHandler uses this same
		/// test.
		/// </summary>
		public static bool CanHandleEvent<T>(GameObject go) where T : IEventSystemHandler { return go != null && go.GetComponents<Component>().Any(c => c is T); }
		public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
		{
			for (var t = root != null ? root.transform : null; t != null; t = t.parent) if (CanHandleEvent<T>(t.gameObject)) return t.gameObject;
			return null;
		}
	}
}
