// Stands in for UniRx's Observable factories: timers and intervals in frame-loop time, per-frame streams
// (EveryUpdate, NextFrame, IntervalFrame, TimerFrame), FromCoroutine and application focus.
using System;
using System.Collections;
using UnityEngine;

namespace UniRx
{
	public static partial class Observable
	{
		/// <summary>An observable whose subscribe function gets an observer that stops at the end of the sequence
		/// or when the subscription is disposed; ending disposes what the function returned.</summary>
		internal static IObservable<T> Create<T>(Func<IObserver<T>, IDisposable> subscribe) { return new AnonymousObservable<T>(subscribe); }

		public static IObservable<long> Timer(TimeSpan dueTime) { return Timer(dueTime, Scheduler.MainThread); }
		public static IObservable<long> Timer(TimeSpan dueTime, IScheduler scheduler)
		{
			return Create<long>(observer => scheduler.Schedule(dueTime, () => { observer.OnNext(0L); observer.OnCompleted(); }));
		}

		public static IObservable<long> Interval(TimeSpan period) { return Interval(period, Scheduler.MainThread); }
		/// <summary>Ticks 0, 1, 2 … every period (at most once a frame), the first a period after subscribing.</summary>
		public static IObservable<long> Interval(TimeSpan period, IScheduler scheduler)
		{
			return Create<long>(observer =>
			{
				float step = Scheduler.Seconds(period), next = scheduler.Clock() + step;
				long count = 0;
				return MainThreadDispatcher.AddWork(FrameCountType.Update, () =>
				{
					if (!Scheduler.Reached(scheduler.Clock(), next)) return true;
					next += step;
					observer.OnNext(count++);
					return true;
				});
			});
		}

		/// <summary>Ticks 0, 1, 2 … at each Update from the next frame on.</summary>
		public static IObservable<long> EveryUpdate() { return EveryFrame(FrameCountType.Update, false); }
		public static IObservable<long> EveryLateUpdate() { return EveryFrame(FrameCountType.Update, true); }

		static IObservable<long> EveryFrame(FrameCountType type, bool late)
		{
			return Create<long>(observer =>
			{
				long count = 0;
				Func<bool> step = () => { observer.OnNext(count++); return true; };
				return late ? MainThreadDispatcher.AddLateUpdateWork(step) : MainThreadDispatcher.AddWork(type, step);
			});
		}

		/// <summary>One item at the next frame (its Update or end), then the end.</summary>
		public static IObservable<Unit> NextFrame(FrameCountType frameCountType = FrameCountType.Update)
		{
			return Create<Unit>(observer => MainThreadDispatcher.AddWork(frameCountType, () =>
			{
				observer.OnNext(Unit.Default);
				observer.OnCompleted();
				return false;
			}));
		}

		/// <summary>Ticks 0, 1, 2 … every intervalFrameCount frames.</summary>
		public static IObservable<long> IntervalFrame(int intervalFrameCount, FrameCountType frameCountType = FrameCountType.Update)
		{
			return Create<long>(observer =>
			{
				int every = Math.Max(1, intervalFrameCount), frames = 0;
				long count = 0;
				return MainThreadDispatcher.AddWork(frameCountType, () =>
				{
					if (++frames < every) return true;
					frames = 0;
					observer.OnNext(count++);
					return true;
				});
			});
		}

		/// <summary>One item (0) dueTimeFrameCount frames later, then the end.</summary>
		public static IObservable<long> TimerFrame(int dueTimeFrameCount, FrameCountType frameCountType = FrameCountType.Update)
		{
			return Create<long>(observer =>
			{
				int start = Time.frameCount;
				return MainThreadDispatcher.AddWork(frameCountType, () =>
				{
					if (Time.frameCount - start < dueTimeFrameCount) return true;
					observer.OnNext(0L);
					observer.OnCompleted();
					return false;
				});
			});
		}

		/// <summary>Runs the coroutine on the dispatcher; one item when it ends, then the end. Disposing stops it at its next step.</summary>
		public static IObservable<Unit> FromCoroutine(Func<IEnumerator> coroutine)
		{
			return Create<Unit>(observer =>
			{
				bool cancelled = false;
				var routine = new CoroutineRunner(coroutine(), () => cancelled,
					() => { observer.OnNext(Unit.Default); observer.OnCompleted(); }, observer.OnError);
				MainThreadDispatcher.StartCoroutine(routine);
				return Disposable.Create(() => cancelled = true);
			});
		}

		/// <summary>The application's focus changes (OnApplicationFocus).</summary>
		public static IObservable<bool> EveryApplicationFocus() { return MainThreadDispatcher.OnApplicationFocusAsObservable(); }
	}

	/// <summary>Drives a coroutine inside an engine coroutine, nested enumerators included, so that its end and its
	/// exceptions can be reported; other yields (WaitForSeconds, AsyncOperation …) are left to the engine.</summary>
	internal sealed class CoroutineRunner : IEnumerator
	{
		readonly System.Collections.Generic.Stack<IEnumerator> m_stack = new System.Collections.Generic.Stack<IEnumerator>();
		readonly Func<bool> m_cancelled;
		readonly Action m_onEnd;
		readonly Action<Exception> m_onError;
		object m_current;

		public CoroutineRunner(IEnumerator routine, Func<bool> cancelled, Action onEnd, Action<Exception> onError)
		{
			m_stack.Push(routine); m_cancelled = cancelled; m_onEnd = onEnd; m_onError = onError;
		}
		public object Current { get { return m_current; } }
		public void Reset() { }
		public bool MoveNext()
		{
			while (true)
			{
				if (m_cancelled != null && m_cancelled()) return false;
				if (m_stack.Count == 0) { m_current = null; m_onEnd(); return false; }
				var top = m_stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception e) { m_stack.Clear(); m_onError(e); return false; }
				if (!moved) { m_stack.Pop(); continue; }
				var y = top.Current;
				// nested enumerators (custom yield instructions too: MoveNext is keepWaiting) run here, as the engine runs them
				if (y is IEnumerator nested) { m_stack.Push(nested); continue; }
				m_current = y;
				return true;
			}
		}
	}
}
