// Stands in for UniRx.Async's UniTask factories: Yield, Delay, DelayFrame, WaitUntil, WaitWhile, WhenAll and
// ToCoroutine, all completing on the frame loop through the MainThreadDispatcher.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UniRx;
using UnityEngine;

namespace UniRx.Async
{
	public readonly partial struct UniTask
	{
		/// <summary>Frame work at a player-loop timing (Update, or the end of the frame for PostLateUpdate), from the next frame on.</summary>
		static void OnPlayerLoop(PlayerLoopTiming timing, Func<bool> step)
		{
			MainThreadDispatcher.AddWork(timing == PlayerLoopTiming.PostLateUpdate ? FrameCountType.EndOfFrame : FrameCountType.Update, step);
		}

		/// <summary>A task completed when the condition holds at a frame (cancelled by the token, faulted by the condition).</summary>
		static UniTask Polling(Func<bool> done, PlayerLoopTiming timing, CancellationToken cancellationToken)
		{
			var promise = new UniTaskPromise();
			OnPlayerLoop(timing, () =>
			{
				if (cancellationToken.IsCancellationRequested) { promise.TrySetCanceled(); return false; }
				bool finished;
				try { finished = done(); }
				catch (Exception e) { promise.TrySetException(e); return false; }
				if (finished) promise.TrySetResult();
				return !finished;
			});
			return new UniTask(promise);
		}

		static UniTask Canceled()
		{
			var promise = new UniTaskPromise();
			promise.TrySetCanceled();
			return new UniTask(promise);
		}

		/// <summary>Completes at the given timing of the next frame.</summary>
		public static UniTask Yield(PlayerLoopTiming timing = PlayerLoopTiming.Update)
		{
			return Polling(() => true, timing, CancellationToken.None);
		}

		/// <summary>Completes once the delay has passed in game time (unscaled time if ignoreTimeScale), at the earliest next frame.</summary>
		public static UniTask Delay(TimeSpan delayTimeSpan, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default(CancellationToken))
		{
			if (cancellationToken.IsCancellationRequested) return Canceled();
			float due = Scheduler.Clock(ignoreTimeScale) + Scheduler.Seconds(delayTimeSpan);
			return Polling(() => Scheduler.Reached(Scheduler.Clock(ignoreTimeScale), due), delayTiming, cancellationToken);
		}

		/// <summary>Completes delayFrameCount frames later (at the earliest next frame).</summary>
		public static UniTask DelayFrame(int delayFrameCount, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default(CancellationToken))
		{
			if (cancellationToken.IsCancellationRequested) return Canceled();
			int start = Time.frameCount;
			return Polling(() => Time.frameCount - start >= delayFrameCount, delayTiming, cancellationToken);
		}

		/// <summary>Completes once the predicate holds: at once if it already does, else at the first frame where it does.</summary>
		public static UniTask WaitUntil(Func<bool> predicate, PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default(CancellationToken))
		{
			if (cancellationToken.IsCancellationRequested) return Canceled();
			try { if (predicate()) return new UniTask(); }
			catch (Exception e) { var failed = new UniTaskPromise(); failed.TrySetException(e); return new UniTask(failed); }
			return Polling(predicate, timing, cancellationToken);
		}

		/// <summary>Completes once the predicate no longer holds.</summary>
		public static UniTask WaitWhile(Func<bool> predicate, PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default(CancellationToken))
		{
			return WaitUntil(() => !predicate(), timing, cancellationToken);
		}

		/// <summary>Completes when all have; faults with the first failure.</summary>
		public static UniTask WhenAll(params UniTask[] tasks) { return WhenAll((IEnumerable<UniTask>)tasks); }
		public static UniTask WhenAll(IEnumerable<UniTask> tasks)
		{
			var list = new List<UniTask>(tasks);
			var promise = new UniTaskPromise();
			int left = list.Count;
			if (left == 0) return new UniTask();
			foreach (var task in list)
			{
				var awaiter = task.GetAwaiter();
				awaiter.OnCompleted(() =>
				{
					try { awaiter.GetResult(); }
					catch (Exception e) { promise.TrySetException(e); return; }
					if (--left == 0) promise.TrySetResult();
				});
			}
			return new UniTask(promise);
		}
		public static UniTask<T[]> WhenAll<T>(params UniTask<T>[] tasks)
		{
			var promise = new UniTaskPromise<T[]>();
			var results = new T[tasks.Length];
			int left = tasks.Length;
			if (left == 0) return new UniTask<T[]>(results);
			for (int i = 0; i < tasks.Length; i++)
			{
				int index = i;
				var awaiter = tasks[i].GetAwaiter();
				awaiter.OnCompleted(() =>
				{
					try { results[index] = awaiter.GetResult(); }
					catch (Exception e) { promise.TrySetException(e); return; }
					if (--left == 0) promise.TrySetResult(results);
				});
			}
			return new UniTask<T[]>(promise);
		}

		/// <summary>A coroutine that starts the task at its first step and ends when the task does (throwing its failure).</summary>
		public static IEnumerator ToCoroutine(Func<UniTask> taskFactory) { return new ToCoroutineEnumerator(taskFactory); }

		internal sealed class ToCoroutineEnumerator : IEnumerator
		{
			Func<UniTask> m_factory;
			UniTask m_task;
			public ToCoroutineEnumerator(Func<UniTask> factory) { m_factory = factory; }
			public ToCoroutineEnumerator(UniTask task) { m_task = task; }
			public object Current { get { return null; } }
			public void Reset() { }
			public bool MoveNext()
			{
				if (m_factory != null) { var f = m_factory; m_factory = null; m_task = f(); }
				var awaiter = m_task.GetAwaiter();
				if (!awaiter.IsCompleted) return true;
				awaiter.GetResult();
				return false;
			}
		}
	}
}
