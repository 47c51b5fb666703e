// Stands in for UniRx.Async's async method builders, which make `async UniTask`, `async UniTask<T>` and
// `async UniTaskVoid` methods compile and run: the method runs at once up to its first pending await, and each
// later step runs on the frame loop's thread (an await that completes on another thread, such as a Task's, is
// handed over to the MainThreadDispatcher, as Unity's synchronization context would).
using System;
using System.Runtime.CompilerServices;
using UniRx;
using UnityEngine;

namespace UniRx.Async
{
	/// <summary>Holds the boxed state machine of a suspended async method and resumes it on the frame loop's thread.</summary>
	internal sealed class StateMachineRunner<TStateMachine> where TStateMachine : IAsyncStateMachine
	{
		internal TStateMachine m_stateMachine;
		internal readonly Action m_resume;
		readonly Action m_moveNext;
		public StateMachineRunner()
		{
			m_moveNext = () => m_stateMachine.MoveNext();
			m_resume = () => MainThreadDispatcher.RunOnLoopThread(m_moveNext);
		}
	}

	internal static class BuilderSupport
	{
		/// <summary>Boxes the state machine (once, with the builder's runner already set in the copy) and returns its resume action.</summary>
		internal static Action Resume<TStateMachine>(ref object runner, ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
		{
			if (runner is StateMachineRunner<TStateMachine> existing) return existing.m_resume;
			// a dispatcher must be there to take continuations that complete on other threads
			if (MainThreadDispatcher.IsLoopThread) MainThreadDispatcher.Ensure();
			var created = new StateMachineRunner<TStateMachine>();
			runner = created;   // the builder lives inside the state machine: set it before the copy below
			created.m_stateMachine = stateMachine;
			return created.m_resume;
		}
	}

	public struct AsyncUniTaskMethodBuilder
	{
		UniTaskPromise m_promise;
		object m_runner;

		public static AsyncUniTaskMethodBuilder Create() { return default(AsyncUniTaskMethodBuilder); }

		public UniTask Task { get { return new UniTask(m_promise ?? (m_promise = new UniTaskPromise())); } }

		public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine { stateMachine.MoveNext(); }
		public void SetStateMachine(IAsyncStateMachine stateMachine) { }

		public void SetResult()
		{
			if (m_promise == null) m_promise = new UniTaskPromise();
			m_promise.TrySetResult();
		}
		public void SetException(Exception exception)
		{
			if (m_promise == null) m_promise = new UniTaskPromise();
			m_promise.TrySetException(exception);
		}

		public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
			where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
		{
			if (m_promise == null) m_promise = new UniTaskPromise();
			awaiter.OnCompleted(BuilderSupport.Resume(ref m_runner, ref stateMachine));
		}
		public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
			where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
		{
			if (m_promise == null) m_promise = new UniTaskPromise();
			awaiter.UnsafeOnCompleted(BuilderSupport.Resume(ref m_runner, ref stateMachine));
		}
	}

	public struct AsyncUniTaskMethodBuilder<T>
	{
		UniTaskPromise<T> m_promise;
		object m_runner;

		public static AsyncUniTaskMethodBuilder<T> Create() { return default(AsyncUniTaskMethodBuilder<T>); }

		public UniTask<T> Task { get { return new UniTask<T>(m_promise ?? (m_promise = new UniTaskPromise<T>())); } }

		public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine { stateMachine.MoveNext(); }
		public void SetStateMachine(IAsyncStateMachine stateMachine) { }

		public void SetResult(T result)
		{
			if (m_promise == null) m_promise = new UniTaskPromise<T>();
			m_promise.TrySetResult(result);
		}
		public void SetException(Exception exception)
		{
			if (m_promise == null) m_promise = new UniTaskPromise<T>();
			m_promise.TrySetException(exception);
		}

		public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
			where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
		{
			if (m_promise == null) m_promise = new UniTaskPromise<T>();
			awaiter.OnCompleted(BuilderSupport.Resume(ref m_runner, ref stateMachine));
		}
		public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
			where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
		{
			if (m_promise == null) m_promise = new UniTaskPromise<T>();
			awaiter.UnsafeOnCompleted(BuilderSupport.Resume(ref m_runner, ref stateMachine));
		}
	}

	public struct AsyncUniTaskVoidMethodBuilder
	{
		object m_runner;

		public static AsyncUniTaskVoidMethodBuilder Create() { return default(AsyncUniTaskVoidMethodBuilder); }

		public UniTaskVoid Task { get { return default(UniTaskVoid); } }

		public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine { stateMachine.MoveNext(); }
		public void SetStateMachine(IAsyncStateMachine stateMachine) { }

		public void SetResult() { }
		/// <summary>Nobody awaits a UniTaskVoid: its failure is logged (a cancellation is not).</summary>
		public void SetException(Exception exception)
		{
			if (!(exception is OperationCanceledException)) Debug.LogException(exception);
		}

		public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
			where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
		{
			awaiter.OnCompleted(BuilderSupport.Resume(ref m_runner, ref stateMachine));
		}
		public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
			where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
		{
			awaiter.UnsafeOnCompleted(BuilderSupport.Resume(ref m_runner, ref stateMachine));
		}
	}
}
