// Stands in for UniRx's schedulers: MainThread runs timed work on the frame loop in game time (Time.time),
// MainThreadIgnoreTimeScale in unscaled time. The default for time-based operators is MainThread, as in UniRx.
using System;
using UnityEngine;

namespace UniRx
{
	/// <summary>Where and on which clock timed work runs; the game only passes the schedulers below.</summary>
	public interface IScheduler { }

	public static class Scheduler
	{
		public static readonly IScheduler MainThread = new MainThreadScheduler(false);
		public static readonly IScheduler MainThreadIgnoreTimeScale = new MainThreadScheduler(true);

		sealed class MainThreadScheduler : IScheduler
		{
			internal readonly bool m_ignoreTimeScale;
			public MainThreadScheduler(bool ignoreTimeScale) { m_ignoreTimeScale = ignoreTimeScale; }
		}

		/// <summary>The scheduler's clock in frame-loop seconds.</summary>
		internal static float Clock(this IScheduler scheduler)
		{
			return scheduler is MainThreadScheduler m && m.m_ignoreTimeScale ? Time.unscaledTime : Time.time;
		}
		internal static float Clock(bool ignoreTimeScale) { return ignoreTimeScale ? Time.unscaledTime : Time.time; }

		/// <summary>True once a clock reading has reached a due time (a float sum of frame steps may land just short).</summary>
		internal static bool Reached(float clock, float due) { return clock >= due - 1e-4f; }

		/// <summary>Runs the action at the first frame (after this one) whose clock has reached now + dueTime.</summary>
		internal static IDisposable Schedule(this IScheduler scheduler, TimeSpan dueTime, Action action)
		{
			float due = scheduler.Clock() + Seconds(dueTime);
			return MainThreadDispatcher.AddWork(FrameCountType.Update, () =>
			{
				if (!Reached(scheduler.Clock(), due)) return true;
				action();
				return false;
			});
		}

		internal static float Seconds(TimeSpan span) { return (float)Math.Max(0.0, span.TotalSeconds); }
	}
}
