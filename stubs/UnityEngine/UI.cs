// Stand-in for Unity's UI types (UnityEngine.UI, UnityEngine.Events): plain holders of their values; events really fire.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	[Serializable]
	public abstract class UnityEventBase
	{
		public void RemoveAllListeners() { Clear(); }
		protected abstract void Clear();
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
}

namespace UnityEngine.UI
{
	public class Selectable : Behaviour
	{
		public bool interactable { get; set; } = true;
		public bool IsInteractable() { return interactable && isActiveAndEnabled; }
	}
	public class Button : Selectable
	{
		[Serializable] public class ButtonClickedEvent : Events.UnityEvent { }
		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
	}
}
