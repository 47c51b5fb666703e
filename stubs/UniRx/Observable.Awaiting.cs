// Stands in for UniRx's bridges from an observable to waiting code: `await observable` (its last item), coroutine
// yield instructions (ToYieldInstruction) and UniTask (ToUniTask).
using System;
using System.Collections;
using UniRx.Async;

namespace UniRx
{
	public static partial class Observable
	{
		/// <summary>Subscribes now; the awaiter completes with the source's last item when it ends.</summary>
		public static AsyncSubject<T> GetAwaiter<T>(this IObservable<T> source)
		{
			var subject = new AsyncSubject<T>();
			source.Subscribe(subject);
			return subject;
		}

		public static ObservableYieldInstruction<T> ToYieldInstruction<T>(this IObservable<T> source)
		{
			return new ObservableYieldInstruction<T>(source);
		}

		/// <summary>A UniTask of the source's last item.</summary>
		public static UniTask<T> ToUniTask<T>(this IObservable<T> source)
		{
			var promise = new UniTaskPromise<T>();
			bool hasValue = false;
			T last = default(T);
			source.Subscribe(new AnonymousObserver<T>(
				x => { hasValue = true; last = x; },
				e => promise.TrySetException(e),
				() =>
				{
					if (hasValue) promise.TrySetResult(last);
					else promise.TrySetException(new InvalidOperationException("Sequence contains no elements"));
				}));
			return new UniTask<T>(promise);
		}
	}

	/// <summary>A coroutine's wait for an observable to end (subscribed at once); IsDone tells when it has.</summary>
	public sealed class ObservableYieldInstruction<T> : IEnumerator
	{
		bool m_done;

		internal ObservableYieldInstruction(IObservable<T> source)
		{
			source.Subscribe(new AnonymousObserver<T>(null, e => m_done = true, () => m_done = true));
		}

		public bool IsDone { get { return m_done; } }

		object IEnumerator.Current { get { return null; } }
		bool IEnumerator.MoveNext() { return !m_done; }
		void IEnumerator.Reset() { }
	}
}
