// Stands in for UniRx's disposables: CompositeDisposable and AddTo (a subscription ends with a collection, or when a
// component's GameObject is destroyed); Disposable and SingleAssignmentDisposable serve the operators.
using System;
using System.Collections.Generic;
using UniRx.Triggers;
using UnityEngine;

namespace UniRx
{
	internal static class Disposable
	{
		public static readonly IDisposable Empty = new EmptyDisposable();
		public static IDisposable Create(Action dispose) { return new ActionDisposable(dispose); }

		sealed class EmptyDisposable : IDisposable { public void Dispose() { } }
		sealed class ActionDisposable : IDisposable
		{
			Action m_dispose;
			public ActionDisposable(Action dispose) { m_dispose = dispose; }
			public void Dispose() { var d = m_dispose; m_dispose = null; d?.Invoke(); }
		}
	}

	/// <summary>Holds one disposable set later; disposing before it is set disposes it as soon as it is set.</summary>
	internal sealed class SingleAssignmentDisposable : IDisposable
	{
		IDisposable m_current;
		bool m_disposed;
		public bool IsDisposed { get { return m_disposed; } }
		public IDisposable Disposable
		{
			get { return m_current; }
			set
			{
				if (m_current != null) throw new InvalidOperationException("Disposable is already set");
				if (m_disposed) { value?.Dispose(); return; }
				m_current = value;
			}
		}
		public void Dispose()
		{
			if (m_disposed) return;
			m_disposed = true;
			var c = m_current; m_current = null;
			c?.Dispose();
		}
	}

	/// <summary>A group of disposables disposed together; one added after Dispose is disposed at once.</summary>
	public sealed class CompositeDisposable : ICollection<IDisposable>, IDisposable
	{
		readonly List<IDisposable> m_items = new List<IDisposable>();
		bool m_disposed;

		public CompositeDisposable() { }
		internal CompositeDisposable(params IDisposable[] disposables) { m_items.AddRange(disposables); }

		public int Count { get { return m_items.Count; } }
		public bool IsReadOnly { get { return false; } }

		public void Add(IDisposable item)
		{
			if (item == null) throw new ArgumentNullException(nameof(item));
			if (m_disposed) { item.Dispose(); return; }
			m_items.Add(item);
		}
		public bool Remove(IDisposable item)
		{
			if (item == null || m_disposed || !m_items.Remove(item)) return false;
			item.Dispose();
			return true;
		}
		/// <summary>Disposes the items held and keeps the group usable.</summary>
		public void Clear()
		{
			var items = m_items.ToArray();
			m_items.Clear();
			foreach (var d in items) d.Dispose();
		}
		public void Dispose()
		{
			if (m_disposed) return;
			m_disposed = true;
			Clear();
		}
		public bool Contains(IDisposable item) { return m_items.Contains(item); }
		public void CopyTo(IDisposable[] array, int arrayIndex) { m_items.CopyTo(array, arrayIndex); }
		public IEnumerator<IDisposable> GetEnumerator() { return new List<IDisposable>(m_items).GetEnumerator(); }
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	public static class DisposableExtensions
	{
		public static T AddTo<T>(this T disposable, ICollection<IDisposable> container) where T : IDisposable
		{
			if (disposable == null) throw new ArgumentNullException(nameof(disposable));
			container.Add(disposable);
			return disposable;
		}

		/// <summary>Disposes when the GameObject is destroyed (at once if it already is).</summary>
		internal static T AddTo<T>(this T disposable, GameObject gameObject) where T : IDisposable
		{
			if (disposable == null) throw new ArgumentNullException(nameof(disposable));
			if (gameObject == null) { disposable.Dispose(); return disposable; }
			ObservableDestroyTrigger.Get(gameObject).AddDisposableOnDestroy(disposable);
			return disposable;
		}

		public static T AddTo<T>(this T disposable, Component component) where T : IDisposable
		{
			if (disposable == null) throw new ArgumentNullException(nameof(disposable));
			if (component == null) { disposable.Dispose(); return disposable; }
			return AddTo(disposable, component.gameObject);
		}

		/// <summary>Adds to the container, and disposes when the component's GameObject is destroyed.</summary>
		public static T AddTo<T>(this T disposable, Component component, ICollection<IDisposable> container) where T : IDisposable
		{
			AddTo(disposable, container);
			return AddTo(disposable, component);
		}
	}
}
