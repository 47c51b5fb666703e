// Stands in for UniRx.Triggers: MonoBehaviour messages as observables. Each extension puts a hidden trigger
// component on the GameObject (once) whose message pushes to the stream.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UniRx.Triggers
{
	/// <summary>Fires once when its GameObject is destroyed, then ends; disposables given to it are disposed then.
	/// A GameObject destroyed without ever being active gets no OnDestroy message, so the dispatcher also looks for
	/// destroyed triggers each frame.</summary>
	[DisallowMultipleComponent]
	internal class ObservableDestroyTrigger : MonoBehaviour
	{
		Subject<Unit> m_onDestroy;
		List<IDisposable> m_disposeOnDestroy;
		bool m_called;
		MainThreadDispatcher.Work m_watch;

		internal static ObservableDestroyTrigger Get(GameObject gameObject)
		{
			var trigger = gameObject.GetComponent<ObservableDestroyTrigger>();
			if (trigger == null)
			{
				trigger = gameObject.AddComponent<ObservableDestroyTrigger>();
				var t = trigger;
				// UniRx has no such per-frame watch, so there a GameObject destroyed without ever
				// being active never fires its destroy stream. Here the dispatcher checks the
				// trigger each frame, and once Unity reports it as null, Fire still runs on the
				// managed object.
				t.m_watch = MainThreadDispatcher.AddDestroyWatch(() => { if (t == null) t.Fire(); return !t.m_called; });
			}
			return trigger;
		}

		internal void AddDisposableOnDestroy(IDisposable disposable)
		{
			if (m_called) { disposable.Dispose(); return; }
			(m_disposeOnDestroy ?? (m_disposeOnDestroy = new List<IDisposable>())).Add(disposable);
		}

		internal IObservable<Unit> OnDestroyAsObservable()
		{
			if (m_called) return Observable.Create<Unit>(o => { o.OnNext(Unit.Default); o.OnCompleted(); return Disposable.Empty; });
			return m_onDestroy ?? (m_onDestroy = new Subject<Unit>());
		}

		void OnDestroy() { Fire(); }

		void Fire()
		{
			if (m_called) return;
			m_called = true;
			m_watch?.Dispose();
			var list = m_disposeOnDestroy; m_disposeOnDestroy = null;
			if (list != null) foreach (var d in list) d.Dispose();
			var subject = m_onDestroy;
			if (subject != null) { subject.OnNext(Unit.Default); subject.OnCompleted(); }
		}
	}

	/// <summary>
	/// These trigger components are internal, while UniRx's trigger classes are public. Code
	/// outside this assembly therefore reaches them only through the extension methods below.
	/// </summary>
	internal abstract class ObservableTriggerBase : MonoBehaviour
	{
		internal static TTrigger Get<TTrigger>(GameObject gameObject) where TTrigger : ObservableTriggerBase
		{
			var trigger = gameObject.GetComponent<TTrigger>();
			return trigger != null ? trigger : gameObject.AddComponent<TTrigger>();
		}
		internal static IObservable<T> Stream<T>(ref Subject<T> subject) { return subject ?? (subject = new Subject<T>()); }
		protected virtual void OnDestroy() { }
	}

	[DisallowMultipleComponent]
	internal class ObservableUpdateTrigger : ObservableTriggerBase
	{
		Subject<Unit> m_update;
		internal IObservable<Unit> UpdateAsObservable() { return Stream(ref m_update); }
		void Update() { m_update?.OnNext(Unit.Default); }
		protected override void OnDestroy() { m_update?.OnCompleted(); }
	}

	[DisallowMultipleComponent]
	internal class ObservableEnableTrigger : ObservableTriggerBase
	{
		Subject<Unit> m_enable, m_disable;
		internal IObservable<Unit> OnEnableAsObservable() { return Stream(ref m_enable); }
		internal IObservable<Unit> OnDisableAsObservable() { return Stream(ref m_disable); }
		void OnEnable() { m_enable?.OnNext(Unit.Default); }
		void OnDisable() { m_disable?.OnNext(Unit.Default); }
		protected override void OnDestroy() { m_enable?.OnCompleted(); m_disable?.OnCompleted(); }
	}

	[DisallowMultipleComponent]
	internal class ObservableBeginDragTrigger : ObservableTriggerBase, IBeginDragHandler
	{
		Subject<PointerEventData> m_beginDrag;
		internal IObservable<PointerEventData> OnBeginDragAsObservable() { return Stream(ref m_beginDrag); }
		void IBeginDragHandler.OnBeginDrag(PointerEventData eventData) { m_beginDrag?.OnNext(eventData); }
		protected override void OnDestroy() { m_beginDrag?.OnCompleted(); }
	}

	public static class ObservableTriggerExtensions
	{
		/// <summary>One item when the component's GameObject is destroyed (at once if it already is), then the end.</summary>
		public static IObservable<Unit> OnDestroyAsObservable(this Component component)
		{
			if (component == null || component.gameObject == null)
				return Observable.Create<Unit>(o => { o.OnNext(Unit.Default); o.OnCompleted(); return Disposable.Empty; });
			return ObservableDestroyTrigger.Get(component.gameObject).OnDestroyAsObservable();
		}

		/// <summary>Each Update of the component's GameObject while it is active; ends when it is destroyed.</summary>
		public static IObservable<Unit> UpdateAsObservable(this Component component)
		{
			if (component == null || component.gameObject == null) return Observable.Create<Unit>(o => { o.OnCompleted(); return Disposable.Empty; });
			return ObservableTriggerBase.Get<ObservableUpdateTrigger>(component.gameObject).UpdateAsObservable();
		}

		public static IObservable<Unit> OnEnableAsObservable(this Component component)
		{
			if (component == null || component.gameObject == null) return Observable.Create<Unit>(o => { o.OnCompleted(); return Disposable.Empty; });
			return ObservableTriggerBase.Get<ObservableEnableTrigger>(component.gameObject).OnEnableAsObservable();
		}

		public static IObservable<Unit> OnDisableAsObservable(this Component component)
		{
			if (component == null || component.gameObject == null) return Observable.Create<Unit>(o => { o.OnCompleted(); return Disposable.Empty; });
			return ObservableTriggerBase.Get<ObservableEnableTrigger>(component.gameObject).OnDisableAsObservable();
		}

		/// <summary>Begin-drag events that reach the UI element's GameObject.</summary>
		public static IObservable<PointerEventData> OnBeginDragAsObservable(this UIBehaviour component)
		{
			if (component == null || component.gameObject == null) return Observable.Create<PointerEventData>(o => { o.OnCompleted(); return Disposable.Empty; });
			return ObservableTriggerBase.Get<ObservableBeginDragTrigger>(component.gameObject).OnBeginDragAsObservable();
		}
	}
}
