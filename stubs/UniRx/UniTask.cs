// Stands in for UniRx.Async's UniTask, UniTask<T> and UniTaskVoid: awaitable results of async methods. A pending
// UniTask is backed by a promise whose continuations run on the frame loop's thread (at once when completed there,
// else at the MainThreadDispatcher's next Update). A UniTask may be awaited more than once.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using UniRx;

namespace UniRx.Async
{
	/// <summary>Where in a frame a wait completes: Update, or PostLateUpdate (after LateUpdate, at the end of the frame).</summary>
	public enum PlayerLoopTiming { Update = 4, PostLateUpdate = 6 }

	/// <summary>The completion behind a pending UniTask: succeeded, faulted or canceled once, then its continuations run.</summary>
	internal class UniTaskPromise
	{
		enum State { Pending, Succeeded, Faulted, Canceled }
		State m_state;
		ExceptionDispatchInfo m_error;
		List<Action> m_continuations;

		public bool IsCompleted { get { return m_state != State.Pending; } }
		public bool TrySetResult() { return Complete(State.Succeeded, null); }
		public bool TrySetException(Exception error)
		{
			if (error is OperationCanceledException) return Complete(State.Canceled, ExceptionDispatchInfo.Capture(error));
			return Complete(State.Faulted, ExceptionDispatchInfo.Capture(error));
		}
		public bool TrySetCanceled() { return Complete(State.Canceled, ExceptionDispatchInfo.Capture(new OperationCanceledException())); }

		bool Complete(State state, ExceptionDispatchInfo error)
		{
			List<Action> continuations;
			lock (this)
			{
				if (m_state != State.Pending) return false;
				m_state = state; m_error = error;
				continuations = m_continuations; m_continuations = null;
			}
			if (continuations != null)
				foreach (var c in continuations) MainThreadDispatcher.RunOnLoopThread(() => Guarded(c));
			return true;
		}

		/// <summary>A continuation that throws is logged; the others still run.</summary>
		static void Guarded(Action continuation)
		{
			try { continuation(); }
			catch (Exception e) { UnityEngine.Debug.LogException(e); }
		}

		/// <summary>Throws the failure (or OperationCanceledException); throws if still pending.</summary>
		public void ThrowIfNotSucceeded()
		{
			switch (m_state)
			{
				case State.Succeeded: return;
				case State.Pending: throw new InvalidOperationException("UniTask is not completed yet");
				default: m_error.Throw(); return;
			}
		}

		public void OnCompleted(Action continuation)
		{
			lock (this)
			{
				if (m_state == State.Pending) { (m_continuations ?? (m_continuations = new List<Action>())).Add(continuation); return; }
			}
			MainThreadDispatcher.RunOnLoopThread(continuation);
		}
	}

	internal sealed class UniTaskPromise<T> : UniTaskPromise
	{
		T m_result;
		public bool TrySetResult(T result)
		{
			if (IsCompleted) return false;
			m_result = result;
			return TrySetResult();
		}
		public T GetResult() { ThrowIfNotSucceeded(); return m_result; }
	}

	[AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
	public readonly partial struct UniTask
	{
		readonly UniTaskPromise m_promise;   // null: completed

		internal UniTask(UniTaskPromise promise) { m_promise = promise; }
		internal UniTaskPromise Promise { get { return m_promise; } }
		internal bool IsCompleted { get { return m_promise == null || m_promise.IsCompleted; } }

		public Awaiter GetAwaiter() { return new Awaiter(this); }

		public readonly struct Awaiter : ICriticalNotifyCompletion
		{
			readonly UniTask m_task;
			public Awaiter(UniTask task) { m_task = task; }
			public bool IsCompleted { get { return m_task.IsCompleted; } }
			public void GetResult() { m_task.m_promise?.ThrowIfNotSucceeded(); }
			public void OnCompleted(Action continuation)
			{
				if (m_task.m_promise == null) continuation();
				else m_task.m_promise.OnCompleted(continuation);
			}
			public void UnsafeOnCompleted(Action continuation) { OnCompleted(continuation); }
		}
	}

	[AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder<>))]
	public readonly struct UniTask<T>
	{
		readonly UniTaskPromise<T> m_promise;   // null: completed with m_result
		readonly T m_result;

		internal UniTask(T result) { m_promise = null; m_result = result; }
		internal UniTask(UniTaskPromise<T> promise) { m_promise = promise; m_result = default(T); }
		internal bool IsCompleted { get { return m_promise == null || m_promise.IsCompleted; } }

		/// <summary>The result once completed (throws its failure; throws if still pending).</summary>
		public T Result { get { return m_promise == null ? m_result : m_promise.GetResult(); } }

		public Awaiter GetAwaiter() { return new Awaiter(this); }

		public static implicit operator UniTask(UniTask<T> task) { return new UniTask(task.m_promise); }

		public readonly struct Awaiter : ICriticalNotifyCompletion
		{
			readonly UniTask<T> m_task;
			public Awaiter(UniTask<T> task) { m_task = task; }
			public bool IsCompleted { get { return m_task.IsCompleted; } }
			public T GetResult() { return m_task.Result; }
			public void OnCompleted(Action continuation)
			{
				if (m_task.m_promise == null) continuation();
				else m_task.m_promise.OnCompleted(continuation);
			}
			public void UnsafeOnCompleted(Action continuation) { OnCompleted(continuation); }
		}
	}

	/// <summary>What an `async UniTaskVoid` method returns: fire and forget; its exceptions are logged.</summary>
	[AsyncMethodBuilder(typeof(AsyncUniTaskVoidMethodBuilder))]
	public readonly struct UniTaskVoid
	{
		public void Forget() { }
	}
}
