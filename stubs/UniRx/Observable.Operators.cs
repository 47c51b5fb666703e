// Stands in for UniRx's operators on IObservable<T>: filtering and shaping (Where, Select, Take, First) and the
// time- and frame-based ones (Delay, DelayFrame, DelaySubscription, Throttle, Timeout) on the frame loop.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UniRx
{
	public static partial class Observable
	{
		public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate)
		{
			return Create<T>(observer => source.Subscribe(new AnonymousObserver<T>(
				x => { if (predicate(x)) observer.OnNext(x); }, observer.OnError, observer.OnCompleted)));
		}

		public static IObservable<TR> Select<T, TR>(this IObservable<T> source, Func<T, TR> selector)
		{
			return Create<TR>(observer => source.Subscribe(new AnonymousObserver<T>(
				x => observer.OnNext(selector(x)), observer.OnError, observer.OnCompleted)));
		}

		/// <summary>The first count items, then the end (and the source is let go).</summary>
		public static IObservable<T> Take<T>(this IObservable<T> source, int count)
		{
			return Create<T>(observer =>
			{
				if (count <= 0) { observer.OnCompleted(); return Disposable.Empty; }
				int left = count;
				return source.Subscribe(new AnonymousObserver<T>(x =>
				{
					if (left <= 0) return;
					left--;
					observer.OnNext(x);
					if (left == 0) observer.OnCompleted();
				}, observer.OnError, observer.OnCompleted));
			});
		}

		/// <summary>The first item, then the end; an error if the source ends without one.</summary>
		public static IObservable<T> First<T>(this IObservable<T> source)
		{
			return Create<T>(observer => source.Subscribe(new AnonymousObserver<T>(
				x => { observer.OnNext(x); observer.OnCompleted(); },
				observer.OnError,
				() => observer.OnError(new InvalidOperationException("sequence is empty")))));
		}

		/// <summary>Each item and the end come dueTime later (errors at once).</summary>
		public static IObservable<T> Delay<T>(this IObservable<T> source, TimeSpan dueTime)
		{
			var scheduler = Scheduler.MainThread;
			return Create<T>(observer =>
			{
				float delay = Scheduler.Seconds(dueTime);
				var queue = new Queue<KeyValuePair<float, Action>>();
				var pump = MainThreadDispatcher.AddWork(FrameCountType.Update, () =>
				{
					while (queue.Count > 0 && Scheduler.Reached(scheduler.Clock(), queue.Peek().Key)) queue.Dequeue().Value();
					return true;
				});
				var upstream = source.Subscribe(new AnonymousObserver<T>(
					x => queue.Enqueue(new KeyValuePair<float, Action>(scheduler.Clock() + delay, () => observer.OnNext(x))),
					observer.OnError,
					() => queue.Enqueue(new KeyValuePair<float, Action>(scheduler.Clock() + delay, observer.OnCompleted))));
				return new CompositeDisposable(upstream, pump);
			});
		}

		/// <summary>Each item and the end come delayFrameCount frames later (errors at once).</summary>
		public static IObservable<T> DelayFrame<T>(this IObservable<T> source, int delayFrameCount, FrameCountType frameCountType = FrameCountType.Update)
		{
			return Create<T>(observer =>
			{
				var queue = new Queue<KeyValuePair<int, Action>>();
				var pump = MainThreadDispatcher.AddWork(frameCountType, () =>
				{
					while (queue.Count > 0 && Time.frameCount >= queue.Peek().Key) queue.Dequeue().Value();
					return true;
				}, Time.frameCount);
				var upstream = source.Subscribe(new AnonymousObserver<T>(
					x => queue.Enqueue(new KeyValuePair<int, Action>(Time.frameCount + Math.Max(1, delayFrameCount), () => observer.OnNext(x))),
					observer.OnError,
					() => queue.Enqueue(new KeyValuePair<int, Action>(Time.frameCount + Math.Max(1, delayFrameCount), observer.OnCompleted))));
				return new CompositeDisposable(upstream, pump);
			});
		}

		/// <summary>Subscribes to the source dueTime after being subscribed to.</summary>
		public static IObservable<T> DelaySubscription<T>(this IObservable<T> source, TimeSpan dueTime, IScheduler scheduler)
		{
			return Create<T>(observer =>
			{
				var upstream = new SingleAssignmentDisposable();
				var timer = scheduler.Schedule(dueTime, () => upstream.Disposable = source.Subscribe(observer));
				return new CompositeDisposable(timer, upstream);
			});
		}

		/// <summary>Subscribes to the source delayFrameCount frames after being subscribed to.</summary>
		public static IObservable<T> DelayFrameSubscription<T>(this IObservable<T> source, int delayFrameCount, FrameCountType frameCountType = FrameCountType.Update)
		{
			return Create<T>(observer =>
			{
				var upstream = new SingleAssignmentDisposable();
				int start = Time.frameCount;
				var timer = MainThreadDispatcher.AddWork(frameCountType, () =>
				{
					if (Time.frameCount - start < delayFrameCount) return true;
					upstream.Disposable = source.Subscribe(observer);
					return false;
				}, Time.frameCount);
				return new CompositeDisposable(timer, upstream);
			});
		}

		/// <summary>Passes an item on only once dueTime has passed without a newer one; at the end the item waiting goes out first.</summary>
		public static IObservable<T> Throttle<T>(this IObservable<T> source, TimeSpan dueTime)
		{
			var scheduler = Scheduler.MainThread;
			return Create<T>(observer =>
			{
				bool pending = false;
				T latest = default(T);
				float due = 0f;
				var pump = MainThreadDispatcher.AddWork(FrameCountType.Update, () =>
				{
					if (pending && Scheduler.Reached(scheduler.Clock(), due)) { pending = false; observer.OnNext(latest); }
					return true;
				});
				var upstream = source.Subscribe(new AnonymousObserver<T>(
					x => { latest = x; pending = true; due = scheduler.Clock() + Scheduler.Seconds(dueTime); },
					e => { pending = false; observer.OnError(e); },
					() => { if (pending) { pending = false; observer.OnNext(latest); } observer.OnCompleted(); }));
				return new CompositeDisposable(upstream, pump);
			});
		}

		/// <summary>Errors with a TimeoutException when dueTime passes (from the subscription or the last item) without an item.</summary>
		public static IObservable<T> Timeout<T>(this IObservable<T> source, TimeSpan dueTime)
		{
			var scheduler = Scheduler.MainThread;
			return Create<T>(observer =>
			{
				float due = scheduler.Clock() + Scheduler.Seconds(dueTime);
				var upstream = new SingleAssignmentDisposable();
				var timer = MainThreadDispatcher.AddWork(FrameCountType.Update, () =>
				{
					if (!Scheduler.Reached(scheduler.Clock(), due)) return true;
					upstream.Dispose();
					observer.OnError(new TimeoutException());
					return false;
				});
				upstream.Disposable = source.Subscribe(new AnonymousObserver<T>(
					x => { due = scheduler.Clock() + Scheduler.Seconds(dueTime); observer.OnNext(x); },
					e => { timer.Dispose(); observer.OnError(e); },
					() => { timer.Dispose(); observer.OnCompleted(); }));
				return new CompositeDisposable(timer, upstream);
			});
		}
	}
}
