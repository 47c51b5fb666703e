// Stands in for UniRx's observers and Subscribe(onNext). As in UniRx, an error that reaches a subscriber that gave
// no error handler is thrown to whoever pushed it.
using System;
using System.Runtime.ExceptionServices;

namespace UniRx
{
	internal sealed class AnonymousObserver<T> : IObserver<T>
	{
		readonly Action<T> m_onNext;
		readonly Action<Exception> m_onError;
		readonly Action m_onCompleted;
		bool m_stopped;

		public AnonymousObserver(Action<T> onNext, Action<Exception> onError, Action onCompleted)
		{
			m_onNext = onNext; m_onError = onError; m_onCompleted = onCompleted;
		}
		public void OnNext(T value) { if (!m_stopped) m_onNext?.Invoke(value); }
		public void OnError(Exception error)
		{
			if (m_stopped) return;
			m_stopped = true;
			if (m_onError != null) m_onError(error);
			else ExceptionDispatchInfo.Capture(error).Throw();
		}
		public void OnCompleted() { if (m_stopped) return; m_stopped = true; m_onCompleted?.Invoke(); }
	}

	/// <summary>Passes items on until the sequence ends or the subscription is disposed; ending disposes the subscription.</summary>
	internal sealed class AutoDetachObserver<T> : IObserver<T>
	{
		readonly IObserver<T> m_observer;
		readonly SingleAssignmentDisposable m_subscription;
		bool m_stopped;

		public AutoDetachObserver(IObserver<T> observer, SingleAssignmentDisposable subscription) { m_observer = observer; m_subscription = subscription; }
		public void OnNext(T value) { if (!m_stopped && !m_subscription.IsDisposed) m_observer.OnNext(value); }
		public void OnError(Exception error)
		{
			if (m_stopped || m_subscription.IsDisposed) return;
			m_stopped = true;
			try { m_observer.OnError(error); } finally { m_subscription.Dispose(); }
		}
		public void OnCompleted()
		{
			if (m_stopped || m_subscription.IsDisposed) return;
			m_stopped = true;
			try { m_observer.OnCompleted(); } finally { m_subscription.Dispose(); }
		}
	}

	internal sealed class AnonymousObservable<T> : IObservable<T>
	{
		readonly Func<IObserver<T>, IDisposable> m_subscribe;
		public AnonymousObservable(Func<IObserver<T>, IDisposable> subscribe) { m_subscribe = subscribe; }
		public IDisposable Subscribe(IObserver<T> observer)
		{
			if (observer == null) throw new ArgumentNullException(nameof(observer));
			var subscription = new SingleAssignmentDisposable();
			subscription.Disposable = m_subscribe(new AutoDetachObserver<T>(observer, subscription)) ?? Disposable.Empty;
			return subscription;
		}
	}

	public static class ObservableExtensions
	{
		public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext)
		{
			return source.Subscribe(new AnonymousObserver<T>(onNext, null, null));
		}
	}
}
