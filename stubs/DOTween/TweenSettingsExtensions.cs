// Stand-in for DOTween's TweenSettingsExtensions: the chained settings of a tween (SetEase, SetDelay, SetLoops,
// SetUpdate, SetId, SetTarget, SetAutoKill, SetRelative, SetSpeedBased, From), its callbacks (OnStart, OnPlay, OnPause,
// OnUpdate, OnStepComplete, OnComplete, OnKill, OnRewind) and the building of sequences (Append, Join, Insert, Prepend,
// intervals and callbacks). Each returns the tween itself for chaining.
using UnityEngine;

namespace DG.Tweening
{
	public static class TweenSettingsExtensions
	{
		public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t.m_independentUpdate = isIndependentUpdate; return t; }
		public static T SetUpdate<T>(this T t, UpdateType updateType, bool isIndependentUpdate = false) where T : Tween { t.m_independentUpdate = isIndependentUpdate; return t; }

		public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.m_ease = ease; t.m_easeCurve = null; t.m_easeFunction = null; return t; }
		public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween { t.SetEase(ease); t.m_overshoot = overshoot; return t; }
		public static T SetEase<T>(this T t, Ease ease, float amplitude, float period) where T : Tween { t.SetEase(ease); t.m_overshoot = amplitude; t.m_period = period; return t; }
		public static T SetEase<T>(this T t, AnimationCurve animCurve) where T : Tween { t.m_easeCurve = animCurve; t.m_easeFunction = null; return t; }
		public static T SetEase<T>(this T t, EaseFunction customEase) where T : Tween { t.m_easeFunction = customEase; t.m_easeCurve = null; return t; }

		/// <summary>A wait before the tween starts (once, before its first loop).</summary>
		public static T SetDelay<T>(this T t, float delay) where T : Tween
		{
			t.m_delay = delay;
			t.m_owner?.Recalculate();
			return t;
		}
		public static T SetDelay<T>(this T t, float delay, bool asPrependedIntervalIfSequence) where T : Tween { return t.SetDelay(delay); }

		/// <summary>How many times the tween runs (-1: forever), and how each new loop runs.</summary>
		public static T SetLoops<T>(this T t, int loops) where T : Tween { return t.SetLoops(loops, t.m_loopType); }
		public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
		{
			t.m_loops = loops < 0 ? -1 : loops == 0 ? 1 : loops;
			if (t.m_owner != null && t.m_loops < 0) t.m_loops = 1;
			t.m_loopType = loopType;
			t.m_owner?.Recalculate();
			return t;
		}

		public static T SetId<T>(this T t, object objectId) where T : Tween { t.id = objectId; return t; }
		public static T SetId<T>(this T t, string stringId) where T : Tween { t.id = stringId; return t; }
		public static T SetId<T>(this T t, int intId) where T : Tween { t.id = intId; return t; }
		public static T SetTarget<T>(this T t, object target) where T : Tween { t.target = target; return t; }
		public static T SetAutoKill<T>(this T t) where T : Tween { t.m_autoKill = true; return t; }
		public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion) where T : Tween { t.m_autoKill = autoKillOnCompletion; return t; }
		public static T SetRecyclable<T>(this T t) where T : Tween { return t; }
		public static T SetRecyclable<T>(this T t, bool recyclable) where T : Tween { return t; }
		public static T SetLink<T>(this T t, GameObject gameObject) where T : Tween { return t; }

		/// <summary>The end value is taken as an offset from the start value.</summary>
		public static T SetRelative<T>(this T t) where T : Tween { return t.SetRelative(true); }
		public static T SetRelative<T>(this T t, bool isRelative) where T : Tween
		{
			if (t is Tweener tw) tw.m_relative = isRelative;
			return t;
		}
		/// <summary>The duration is taken as a speed (units per second).</summary>
		public static T SetSpeedBased<T>(this T t) where T : Tween { return t.SetSpeedBased(true); }
		public static T SetSpeedBased<T>(this T t, bool isSpeedBased) where T : Tween
		{
			if (t is Tweener tw) tw.m_speedBased = isSpeedBased;
			return t;
		}

		/// <summary>The tween runs from the given value to the target's current one: the target is set to the given value at once.</summary>
		public static T From<T>(this T t) where T : Tweener { t.SetFrom(false); return t; }
		public static T From<T>(this T t, bool isRelative) where T : Tweener { t.SetFrom(isRelative); return t; }

		public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { t.onStart = action; return t; }
		public static T OnPlay<T>(this T t, TweenCallback action) where T : Tween { t.onPlay = action; return t; }
		public static T OnPause<T>(this T t, TweenCallback action) where T : Tween { t.onPause = action; return t; }
		public static T OnRewind<T>(this T t, TweenCallback action) where T : Tween { t.onRewind = action; return t; }
		public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }
		public static T OnStepComplete<T>(this T t, TweenCallback action) where T : Tween { t.onStepComplete = action; return t; }
		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
		public static T OnKill<T>(this T t, TweenCallback action) where T : Tween { t.onKill = action; return t; }

		public static Sequence Append(this Sequence s, Tween t) { return s.DoAppend(t); }
		public static Sequence Join(this Sequence s, Tween t) { return s.DoJoin(t); }
		public static Sequence Insert(this Sequence s, float atPosition, Tween t) { return s.AddTween(atPosition, t); }
		public static Sequence Prepend(this Sequence s, Tween t) { return s.DoPrepend(t); }
		public static Sequence AppendInterval(this Sequence s, float interval) { return s.DoAppendInterval(interval); }
		public static Sequence PrependInterval(this Sequence s, float interval) { return s.DoPrependInterval(interval); }
		public static Sequence AppendCallback(this Sequence s, TweenCallback callback) { return s.DoAppendCallback(callback); }
		public static Sequence PrependCallback(this Sequence s, TweenCallback callback) { return s.DoPrependCallback(callback); }
		public static Sequence InsertCallback(this Sequence s, float atPosition, TweenCallback callback) { return s.AddCallback(atPosition, callback); }
	}
}
