// Stand-in for Unity's UI types (UnityEngine.UI, UnityEngine.Events): plain holders of their values; events really fire.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
	public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

	[Serializable]
	public abstract class UnityEventBase
	{
		public void RemoveAllListeners() { Clear(); }
		protected abstract void Clear();
		/// <summary>
		/// Always 0 here, where Unity counts the listeners saved with the event; only listeners
		/// added by AddListener exist in this stub.
		/// </summary>
		public int GetPersistentEventCount() { return 0; }
	}
	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		[NonSerialized] List<UnityAction> m_calls = new List<UnityAction>();
		List<UnityAction> Calls { get { return m_calls ?? (m_calls = new List<UnityAction>()); } }
		public void AddListener(UnityAction call) { Calls.Add(call); }
		public void RemoveListener(UnityAction call) { Calls.Remove(call); }
		protected override void Clear() { Calls.Clear(); }
		public void Invoke() { foreach (var c in Calls.ToArray()) c(); }
	}
	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		[NonSerialized] List<UnityAction<T0>> m_calls = new List<UnityAction<T0>>();
		List<UnityAction<T0>> Calls { get { return m_calls ?? (m_calls = new List<UnityAction<T0>>()); } }
		public void AddListener(UnityAction<T0> call) { Calls.Add(call); }
		public void RemoveListener(UnityAction<T0> call) { Calls.Remove(call); }
		protected override void Clear() { Calls.Clear(); }
		public void Invoke(T0 arg0) { foreach (var c in Calls.ToArray()) c(arg0); }
	}
	[Serializable]
	public class UnityEvent<T0, T1> : UnityEventBase
	{
		[NonSerialized] List<UnityAction<T0, T1>> m_calls = new List<UnityAction<T0, T1>>();
		List<UnityAction<T0, T1>> Calls { get { return m_calls ?? (m_calls = new List<UnityAction<T0, T1>>()); } }
		public void AddListener(UnityAction<T0, T1> call) { Calls.Add(call); }
		public void RemoveListener(UnityAction<T0, T1> call) { Calls.Remove(call); }
		protected override void Clear() { Calls.Clear(); }
		public void Invoke(T0 arg0, T1 arg1) { foreach (var c in Calls.ToArray()) c(arg0, arg1); }
	}
	[Serializable]
	public class UnityEvent<T0, T1, T2> : UnityEventBase
	{
		[NonSerialized] List<UnityAction<T0, T1, T2>> m_calls = new List<UnityAction<T0, T1, T2>>();
		List<UnityAction<T0, T1, T2>> Calls { get { return m_calls ?? (m_calls = new List<UnityAction<T0, T1, T2>>()); } }
		public void AddListener(UnityAction<T0, T1, T2> call) { Calls.Add(call); }
		public void RemoveListener(UnityAction<T0, T1, T2> call) { Calls.Remove(call); }
		protected override void Clear() { Calls.Clear(); }
		public void Invoke(T0 arg0, T1 arg1, T2 arg2) { foreach (var c in Calls.ToArray()) c(arg0, arg1, arg2); }
	}
}

namespace UnityEngine.UI
{
	/// <summary>
	/// Colors, transition, spriteState and animationTriggers are stored, but the handlers below
	/// apply no tint, sprite swap or animation, unlike Unity.
	/// </summary>
	public class Selectable : EventSystems.UIBehaviour, EventSystems.IPointerDownHandler, EventSystems.IPointerUpHandler,
		EventSystems.IPointerEnterHandler, EventSystems.IPointerExitHandler, EventSystems.ISelectHandler, EventSystems.IDeselectHandler
	{
		public enum Transition { None, ColorTint, SpriteSwap, Animation }
		public bool interactable { get; set; } = true;
		public bool IsInteractable() { return interactable && isActiveAndEnabled; }
		public Graphic targetGraphic { get; set; }
		public Image image { get { return targetGraphic as Image; } set { targetGraphic = value; } }
		public Animator animator { get { return GetComponent<Animator>(); } }
		public Transition transition { get; set; } = Transition.ColorTint;
		public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
		public SpriteState spriteState { get; set; }
		public AnimationTriggers animationTriggers { get; set; } = new AnimationTriggers();
		public Navigation navigation { get; set; } = Navigation.defaultNavigation;
		/// <summary>Pointer and selection state, as the handlers below are called by whoever drives input.</summary>
		protected bool isPointerInside { get; private set; }
		protected bool isPointerDown { get; private set; }
		protected bool hasSelection { get; private set; }
		protected bool IsPressed() { return IsActive() && isPointerDown; }
		/// <summary>
		/// With no current EventSystem this stub marks itself selected, where Unity's Select
		/// returns without doing anything.
		/// </summary>
		public virtual void Select() { if (EventSystems.EventSystem.current != null) EventSystems.EventSystem.current.SetSelectedGameObject(gameObject); else hasSelection = true; }
		/// <summary>
		/// This stub ignores non-left buttons' absence of a check and differs from Unity here:
		/// Unity returns for non-left buttons, selects the object and sets isPointerDown even when
		/// not interactable, while this stub only sets isPointerDown, and only when interactable.
		/// </summary>
		public virtual void OnPointerDown(EventSystems.PointerEventData eventData) { if (IsInteractable()) isPointerDown = true; }
		public virtual void OnPointerUp(EventSystems.PointerEventData eventData) { isPointerDown = false; }
		public virtual void OnPointerEnter(EventSystems.PointerEventData eventData) { isPointerInside = true; }
		public virtual void OnPointerExit(EventSystems.PointerEventData eventData) { isPointerInside = false; }
		public virtual void OnSelect(EventSystems.BaseEventData eventData) { hasSelection = true; }
		public virtual void OnDeselect(EventSystems.BaseEventData eventData) { hasSelection = false; }
	}
	public class Button : Selectable, EventSystems.IPointerClickHandler, EventSystems.ISubmitHandler
	{
		[Serializable] public class ButtonClickedEvent : Events.UnityEvent { }
		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
		/// <summary>A click on an interactable, active button fires onClick.</summary>
		public virtual void OnPointerClick(EventSystems.PointerEventData eventData)
		{
			if (eventData != null && eventData.button != EventSystems.PointerEventData.InputButton.Left) return;
			if (IsActive() && IsInteractable()) onClick.Invoke();
		}
		public virtual void OnSubmit(EventSystems.BaseEventData eventData) { if (IsActive() && IsInteractable()) onClick.Invoke(); }
	}
}
