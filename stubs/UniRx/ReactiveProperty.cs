// Stands in for UniRx's reactive properties: a value that notifies its subscribers when it changes, and gives a
// new subscriber the current value first.
using System;
using System.Collections.Generic;

namespace UniRx
{
	[Serializable]
	public class ReactiveProperty<T> : IObservable<T>
	{
		T m_value;
		[NonSerialized] Subject<T> m_subject;

		public ReactiveProperty() : this(default(T)) { }
		public ReactiveProperty(T initialValue) { m_value = initialValue; }

		/// <summary>Setting a different value notifies the subscribers.</summary>
		public T Value
		{
			get { return m_value; }
			set
			{
				if (EqualityComparer<T>.Default.Equals(m_value, value)) return;
				m_value = value;
				m_subject?.OnNext(value);
			}
		}
		/// <summary>A ReactiveProperty always has a value (its initial one, or default).</summary>
		public bool HasValue { get { return true; } }

		/// <summary>The subscriber gets the current value at once, then each change.</summary>
		public IDisposable Subscribe(IObserver<T> observer)
		{
			if (m_subject == null) m_subject = new Subject<T>();
			var subscription = m_subject.Subscribe(observer);
			observer.OnNext(m_value);
			return subscription;
		}

		public override string ToString() { return m_value == null ? "(null)" : m_value.ToString(); }
	}

	[Serializable]
	public class FloatReactiveProperty : ReactiveProperty<float>
	{
		public FloatReactiveProperty() { }
		public FloatReactiveProperty(float initialValue) : base(initialValue) { }
	}

	[Serializable]
	public class AnimationCurveReactiveProperty : ReactiveProperty<UnityEngine.AnimationCurve>
	{
		public AnimationCurveReactiveProperty() { }
		public AnimationCurveReactiveProperty(UnityEngine.AnimationCurve initialValue) : base(initialValue) { }
	}

	/// <summary>Follows a source (subscribed at once): holds its latest item and passes on changes; a subscriber gets
	/// the latest item first, once there is one.</summary>
	public class ReadOnlyReactiveProperty<T> : IObservable<T>
	{
		readonly Subject<T> m_subject = new Subject<T>();
		T m_value;
		bool m_hasValue, m_stopped;
		Exception m_error;

		internal ReadOnlyReactiveProperty(IObservable<T> source)
		{
			source.Subscribe(new AnonymousObserver<T>(OnSourceNext, OnSourceError, OnSourceCompleted));
		}

		public T Value { get { return m_value; } }

		void OnSourceNext(T value)
		{
			if (m_hasValue && EqualityComparer<T>.Default.Equals(m_value, value)) return;
			m_value = value; m_hasValue = true;
			m_subject.OnNext(value);
		}
		void OnSourceError(Exception error) { m_stopped = true; m_error = error; m_subject.OnError(error); }
		void OnSourceCompleted() { m_stopped = true; m_subject.OnCompleted(); }

		public IDisposable Subscribe(IObserver<T> observer)
		{
			if (m_stopped)
			{
				if (m_hasValue) observer.OnNext(m_value);
				if (m_error != null) observer.OnError(m_error); else observer.OnCompleted();
				return Disposable.Empty;
			}
			var subscription = m_subject.Subscribe(observer);
			if (m_hasValue) observer.OnNext(m_value);
			return subscription;
		}
	}

	public static class ReactivePropertyExtensions
	{
		public static ReadOnlyReactiveProperty<T> ToReadOnlyReactiveProperty<T>(this IObservable<T> source)
		{
			return new ReadOnlyReactiveProperty<T>(source);
		}
	}
}
