// Stands in for UniRx.Async's UniTask extensions: Forget, Timeout, TimeoutWithoutException, ToCoroutine, and
// ToUniTask for coroutines (run on the MainThreadDispatcher) and AsyncOperations, and `await` of a coroutine.
using System;
using System.Collections;
using UniRx;
using UnityEngine;

namespace UniRx.Async
{
	public static class UniTaskExtensions
	{
		/// <summary>Nobody awaits the task: its failure is logged when it comes (a cancellation is not).</summary>
		public static void Forget(this UniTask task)
		{
			var awaiter = task.GetAwaiter();
			awaiter.OnCompleted(() =>
			{
				try { awaiter.GetResult(); }
				catch (OperationCanceledException) { }
				catch (Exception e) { Debug.LogException(e); }
			});
		}
		public static void Forget<T>(this UniTask<T> task) { Forget((UniTask)task); }

		/// <summary>Faults with a TimeoutException if the task has not completed within the timeout (the task itself goes on).</summary>
		public static UniTask Timeout(this UniTask task, TimeSpan timeout, bool ignoreTimeScale = false)
		{
			var promise = new UniTaskPromise();
			Race(task, timeout, ignoreTimeScale,
				error => { if (error == null) promise.TrySetResult(); else promise.TrySetException(error); },
				() => promise.TrySetException(new TimeoutException("Exceed Timeout:" + timeout)));
			return new UniTask(promise);
		}

		/// <summary>True if the timeout came first, false if the task completed (its failure is passed on).</summary>
		public static UniTask<bool> TimeoutWithoutException(this UniTask task, TimeSpan timeout, bool ignoreTimeScale = false)
		{
			var promise = new UniTaskPromise<bool>();
			Race(task, timeout, ignoreTimeScale,
				error => { if (error == null) promise.TrySetResult(false); else promise.TrySetException(error); },
				() => promise.TrySetResult(true));
			return new UniTask<bool>(promise);
		}

		static void Race(UniTask task, TimeSpan timeout, bool ignoreTimeScale, Action<Exception> onTask, Action onTimeout)
		{
			bool finished = false;
			var awaiter = task.GetAwaiter();
			if (awaiter.IsCompleted) { Finish(awaiter, onTask); return; }
			float due = Scheduler.Clock(ignoreTimeScale) + Scheduler.Seconds(timeout);
			var timer = MainThreadDispatcher.AddWork(FrameCountType.Update, () =>
			{
				if (finished) return false;
				if (!Scheduler.Reached(Scheduler.Clock(ignoreTimeScale), due)) return true;
				finished = true;
				onTimeout();
				return false;
			});
			awaiter.OnCompleted(() =>
			{
				if (finished) return;
				finished = true;
				timer.Dispose();
				Finish(awaiter, onTask);
			});
		}
		static void Finish(UniTask.Awaiter awaiter, Action<Exception> onTask)
		{
			Exception error = null;
			try { awaiter.GetResult(); } catch (Exception e) { error = e; }
			onTask(error);
		}

		/// <summary>A coroutine that ends when the task does (throwing its failure).</summary>
		public static IEnumerator ToCoroutine(this UniTask task) { return new UniTask.ToCoroutineEnumerator(task); }

		/// <summary>Runs the coroutine on the MainThreadDispatcher; the task completes when it ends (faults if it throws).</summary>
		public static UniTask ToUniTask(this IEnumerator enumerator)
		{
			var promise = new UniTaskPromise();
			MainThreadDispatcher.StartCoroutine(new CoroutineRunner(enumerator, null, () => promise.TrySetResult(), e => promise.TrySetException(e)));
			return new UniTask(promise);
		}

		/// <summary>`await enumerator`: runs it as a coroutine on the MainThreadDispatcher (see ToUniTask).</summary>
		public static UniTask.Awaiter GetAwaiter(this IEnumerator enumerator) { return enumerator.ToUniTask().GetAwaiter(); }

		/// <summary>Completes when the operation is done.</summary>
		public static UniTask ToUniTask(this AsyncOperation asyncOperation)
		{
			if (asyncOperation.isDone) return new UniTask();
			var promise = new UniTaskPromise();
			asyncOperation.completed += _ => promise.TrySetResult();
			return new UniTask(promise);
		}
	}
}
