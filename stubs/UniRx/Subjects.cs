// Stands in for UniRx's subjects: Subject<T> pushes each item to its subscribers; AsyncSubject<T> keeps the last
// item of what it observes and is the awaiter of an observable (`await observable`, GetAwaiter().IsCompleted).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace UniRx
{
	public sealed class Subject<T> : IObserver<T>, IObservable<T>, IDisposable
	{
		sealed class Subscription : IDisposable
		{
			internal Subject<T> m_parent;
			internal IObserver<T> m_observer;
			public void Dispose()
			{
				var p = m_parent;
				if (p == null) return;
				m_parent = null;
				p.m_observers.Remove(this);
			}
		}

		readonly List<Subscription> m_observers = new List<Subscription>();
		bool m_stopped, m_disposed;
		Exception m_error;

		public void OnNext(T value)
		{
			ThrowIfDisposed();
			if (m_stopped) return;
			foreach (var s in m_observers.ToArray())
				if (s.m_parent != null) s.m_observer.OnNext(value);
		}
		public void OnError(Exception error)
		{
			if (error == null) throw new ArgumentNullException(nameof(error));
			ThrowIfDisposed();
			if (m_stopped) return;
			m_stopped = true; m_error = error;
			foreach (var s in Detach()) s.OnError(error);
		}
		public void OnCompleted()
		{
			ThrowIfDisposed();
			if (m_stopped) return;
			m_stopped = true;
			foreach (var s in Detach()) s.OnCompleted();
		}
		public IDisposable Subscribe(IObserver<T> observer)
		{
			if (observer == null) throw new ArgumentNullException(nameof(observer));
			ThrowIfDisposed();
			if (m_stopped)
			{
				if (m_error != null) observer.OnError(m_error); else observer.OnCompleted();
				return Disposable.Empty;
			}
			var s = new Subscription { m_parent = this, m_observer = observer };
			m_observers.Add(s);
			return s;
		}
		public void Dispose()
		{
			m_disposed = true;
			foreach (var s in m_observers) s.m_parent = null;
			m_observers.Clear();
		}

		List<IObserver<T>> Detach()
		{
			var list = new List<IObserver<T>>();
			foreach (var s in m_observers) { s.m_parent = null; list.Add(s.m_observer); }
			m_observers.Clear();
			return list;
		}
		void ThrowIfDisposed() { if (m_disposed) throw new ObjectDisposedException("Subject"); }
	}

	/// <summary>
	/// Unlike UniRx's AsyncSubject, this one is not an IObservable, so nothing can subscribe to it.
	/// It only keeps the last item and serves as an awaiter.
	/// </summary>
	public sealed class AsyncSubject<T> : IObserver<T>, INotifyCompletion
	{
		readonly List<Action> m_continuations = new List<Action>();
		T m_value;
		bool m_hasValue, m_completed;
		Exception m_error;

		public bool IsCompleted { get { return m_completed; } }

		public void OnNext(T value) { if (!m_completed) { m_value = value; m_hasValue = true; } }
		/// <summary>
		/// A null error is accepted here and leaves m_error null, where UniRx throws
		/// ArgumentNullException.
		/// </summary>
		public void OnError(Exception error) { if (m_completed) return; m_error = error; Complete(); }
		public void OnCompleted() { if (!m_completed) Complete(); }

		public AsyncSubject<T> GetAwaiter() { return this; }
		/// <summary>The last item (throws the sequence's error, or if it had no item).</summary>
		public T GetResult()
		{
			// A pending subject throws here, whereas UniRx's GetResult blocks the calling thread
			// until the subject completes.
			if (!m_completed) throw new InvalidOperationException("AsyncSubject is not completed yet");
			if (m_error != null) ExceptionDispatchInfo.Capture(m_error).Throw();
			if (!m_hasValue) throw new InvalidOperationException("Sequence contains no elements");
			return m_value;
		}
		public void OnCompleted(Action continuation)
		{
			if (m_completed) continuation();
			else m_continuations.Add(continuation);
		}

		void Complete()
		{
			m_completed = true;
			var list = m_continuations.ToArray();
			m_continuations.Clear();
			foreach (var c in list)
				try { c(); } catch (Exception e) { UnityEngine.Debug.LogException(e); }
		}
	}
}
