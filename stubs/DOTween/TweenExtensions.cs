// Stand-in for DOTween's TweenExtensions: control of one tween (Play, Pause, TogglePause, Restart, Rewind, Goto,
// Complete), what it is doing (IsActive, IsPlaying, IsComplete, Duration, Elapsed, Loops, CompletedLoops, Delay), and
// yield instructions for coroutines that end when the tween completes, is killed, starts or reaches a loop or position.
using System;
using UnityEngine;

namespace DG.Tweening
{
	public static class TweenExtensions
	{
		public static T Play<T>(this T t) where T : Tween
		{
			if (t.m_active && !t.m_complete && !t.m_playing) { t.m_playing = true; t.onPlay?.Invoke(); }
			return t;
		}
		public static T Pause<T>(this T t) where T : Tween
		{
			if (t.m_active && t.m_playing) { t.m_playing = false; t.onPause?.Invoke(); }
			return t;
		}
		/// <summary>Kills the tween (see Tween.KillTween); like DOTween, a null tween is ignored.</summary>
		public static void Kill(this Tween t, bool complete = false) { if (t != null) t.KillTween(complete); }
		public static void TogglePause(this Tween t) { if (t.m_playing) t.Pause(); else t.Play(); }
		public static void PlayForward(this Tween t) { t.Play(); }

		/// <summary>Back to the start (before its delay, if includeDelay) and playing.</summary>
		public static void Restart(this Tween t, bool includeDelay = true, float changeDelayTo = -1f)
		{
			if (!t.m_active) return;
			Rewind(t, includeDelay);
			if (changeDelayTo >= 0f) { t.m_delay = changeDelayTo; t.m_delayElapsed = includeDelay ? 0f : t.m_delay; }
			t.m_playing = true;
			t.onPlay?.Invoke();
		}
		/// <summary>Back to the start and paused.</summary>
		public static void Rewind(this Tween t, bool includeDelay = true)
		{
			if (!t.m_active) return;
			if (t.m_started) t.MoveTo(0f, false);
			t.m_complete = false;
			t.m_playing = false;
			t.m_delayElapsed = includeDelay ? 0f : t.m_delay;
			t.onRewind?.Invoke();
		}
		public static void SmoothRewind(this Tween t) { t.Rewind(); }
		/// <summary>Jumps to a position (in seconds, loops included, delay excluded), firing the callbacks passed; plays on if andPlay.</summary>
		public static void Goto(this Tween t, float to, bool andPlay = false)
		{
			if (!t.m_active) return;
			t.m_delayElapsed = t.m_delay;
			t.MoveTo(to, true);
			if (t.m_active) t.m_playing = andPlay && !t.m_complete;
		}
		public static void Complete(this Tween t) { t.Complete(false); }
		public static void ForceInit(this Tween t) { if (t.m_active) t.Startup(); }

		public static bool IsActive(this Tween t) { return t != null && t.m_active; }
		public static bool IsPlaying(this Tween t) { return t.m_active && t.m_playing && !t.m_complete; }
		public static bool IsComplete(this Tween t) { return t.m_active && t.m_complete; }
		public static bool IsInitialized(this Tween t) { return t.m_started; }
		public static bool IsBackwards(this Tween t) { return t.isBackwards; }

		public static float Duration(this Tween t, bool includeLoops = true) { return includeLoops ? t.FullDuration : t.m_duration; }
		public static float Elapsed(this Tween t, bool includeLoops = true)
		{
			if (includeLoops || t.m_duration <= 0) return t.m_position;
			return t.m_complete ? t.m_duration : t.m_position - CompletedLoops(t) * t.m_duration;
		}
		public static float ElapsedPercentage(this Tween t, bool includeLoops = true)
		{
			float d = t.Duration(includeLoops);
			return d > 0 && !float.IsInfinity(d) ? t.Elapsed(includeLoops) / d : t.m_complete ? 1f : 0f;
		}
		public static float ElapsedDirectionalPercentage(this Tween t) { return t.ElapsedPercentage(false); }
		public static float Delay(this Tween t) { return t.m_delay; }
		public static float ElapsedDelay(this Tween t) { return t.m_delayElapsed; }
		public static int Loops(this Tween t) { return t.m_loops; }
		public static int CompletedLoops(this Tween t)
		{
			if (t.m_duration <= 0) return t.m_complete ? Math.Max(1, t.m_loops) : 0;
			int n = (int)Math.Floor(t.m_position / t.m_duration);
			return t.Infinite ? n : Math.Min(n, t.m_loops);
		}

		/// <summary>For a coroutine: yields until the tween completes or is killed.</summary>
		public static YieldInstruction WaitForCompletion(this Tween t) { return DOTweenDriver.WaitUntil(() => !t.m_active || t.m_complete); }
		public static YieldInstruction WaitForKill(this Tween t) { return DOTweenDriver.WaitUntil(() => !t.m_active); }
		public static YieldInstruction WaitForStart(this Tween t) { return DOTweenDriver.WaitUntil(() => !t.m_active || t.m_started); }
		public static YieldInstruction WaitForRewind(this Tween t) { return DOTweenDriver.WaitUntil(() => !t.m_active || !t.m_playing && t.m_position <= 0f); }
		public static YieldInstruction WaitForElapsedLoops(this Tween t, int elapsedLoops) { return DOTweenDriver.WaitUntil(() => !t.m_active || t.CompletedLoops() >= elapsedLoops); }
		public static YieldInstruction WaitForPosition(this Tween t, float position) { return DOTweenDriver.WaitUntil(() => !t.m_active || t.m_position >= position); }
	}
}
