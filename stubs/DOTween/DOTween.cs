// Stand-in for DOTween's static class DG.Tweening.DOTween: tweens of any value through a getter and a setter (To),
// new sequences, and control of the running tweens by their id or target (Kill, Complete, Pause, Play, IsTweening,
// KillAll, Clear).
using System.Linq;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
	public class DOTween
	{
		/// <summary>Ease of new tweeners (sequences ease linearly). DOTween reads it from the project's settings asset, which
		/// is not here: the stand-in's default is linear, as its tweens always were.</summary>
		public static Ease defaultEaseType = Ease.Linear;
		public static bool defaultAutoKill = true;
		public static LoopType defaultLoopType = LoopType.Restart;
		/// <summary>Speed of all tweens (multiplies each tween's own timeScale).</summary>
		public static float timeScale = 1f;
		public static bool useSafeMode = true;

		public static void Init() { }
		public static void SetTweensCapacity(int tweenersCapacity, int sequencesCapacity) { }

		public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) { return new ValueTweener<float>(getter, setter, endValue, duration, TweenMaths.Float); }
		public static Tweener To(DOGetter<double> getter, DOSetter<double> setter, double endValue, float duration) { return new ValueTweener<double>(getter, setter, endValue, duration, TweenMaths.Double); }
		public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration) { return new ValueTweener<int>(getter, setter, endValue, duration, TweenMaths.Int); }
		public static Tweener To(DOGetter<uint> getter, DOSetter<uint> setter, uint endValue, float duration) { return new ValueTweener<uint>(getter, setter, endValue, duration, TweenMaths.UInt); }
		public static Tweener To(DOGetter<long> getter, DOSetter<long> setter, long endValue, float duration) { return new ValueTweener<long>(getter, setter, endValue, duration, TweenMaths.Long); }
		public static Tweener To(DOGetter<string> getter, DOSetter<string> setter, string endValue, float duration) { return new ValueTweener<string>(getter, setter, endValue, duration, TweenMaths.Text); }
		public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration) { return new ValueTweener<Vector2>(getter, setter, endValue, duration, TweenMaths.Vector2); }
		public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration) { return new ValueTweener<Vector3>(getter, setter, endValue, duration, TweenMaths.Vector3); }
		public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration) { return new ValueTweener<Color>(getter, setter, endValue, duration, TweenMaths.Color); }
		public static Tweener To(DOGetter<Rect> getter, DOSetter<Rect> setter, Rect endValue, float duration) { return new ValueTweener<Rect>(getter, setter, endValue, duration, TweenMaths.Rect); }
		/// <summary>A tween of a float from 0 to endValue handed to the setter (DOTween's virtual tween).</summary>
		public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration)
		{
			float v = startValue;
			return new ValueTweener<float>(() => v, x => { v = x; setter(x); }, endValue, duration, TweenMaths.Float);
		}
		public static Tweener ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration)
		{
			var t = new ValueTweener<float>(() => getter().a, a => { var c = getter(); c.a = a; setter(c); }, endValue, duration, TweenMaths.Float);
			return t;
		}

		public static Sequence Sequence() { return new Sequence(); }

		static bool Matches(Tween t, object targetOrId) { return Equals(t.id, targetOrId) || Equals(t.target, targetOrId); }

		/// <summary>Kills the tweens whose id or target is the given object (completing them first if complete); the count killed.</summary>
		public static int Kill(object targetOrId, bool complete = false)
		{
			int n = 0;
			foreach (var t in DOTweenDriver.Alive().Where(t => Matches(t, targetOrId)).ToList()) { t.Kill(complete); n++; }
			return n;
		}
		public static int Kill(object target, object id, bool complete = false)
		{
			int n = 0;
			foreach (var t in DOTweenDriver.Alive().Where(t => Equals(t.target, target) && Equals(t.id, id)).ToList()) { t.Kill(complete); n++; }
			return n;
		}
		public static int KillAll(bool complete = false)
		{
			int n = 0;
			foreach (var t in DOTweenDriver.Alive().ToList()) { t.Kill(complete); n++; }
			return n;
		}
		public static int KillAll(bool complete, params object[] idsOrTargetsToExclude)
		{
			int n = 0;
			foreach (var t in DOTweenDriver.Alive().Where(t => !idsOrTargetsToExclude.Any(o => Matches(t, o))).ToList()) { t.Kill(complete); n++; }
			return n;
		}
		/// <summary>Kills every tween at once, firing no callbacks.</summary>
		public static void Clear(bool destroy = false)
		{
			foreach (var t in DOTweenDriver.Tweens.ToList()) { t.m_active = false; t.m_playing = false; }
			DOTweenDriver.Tweens.Clear();
		}
		public static int Complete(object targetOrId, bool withCallbacks = false)
		{
			int n = 0;
			foreach (var t in DOTweenDriver.Alive().Where(t => Matches(t, targetOrId)).ToList()) { if (!t.m_complete && !t.Infinite) { t.Complete(withCallbacks); n++; } }
			return n;
		}
		public static int CompleteAll(bool withCallbacks = false)
		{
			int n = 0;
			foreach (var t in DOTweenDriver.Alive().ToList()) { if (!t.m_complete && !t.Infinite) { t.Complete(withCallbacks); n++; } }
			return n;
		}
		public static int Pause(object targetOrId)
		{
			int n = 0;
			foreach (var t in DOTweenDriver.Alive().Where(t => Matches(t, targetOrId) && t.m_playing).ToList()) { t.Pause(); n++; }
			return n;
		}
		public static int Play(object targetOrId)
		{
			int n = 0;
			foreach (var t in DOTweenDriver.Alive().Where(t => Matches(t, targetOrId) && !t.m_playing && !t.m_complete).ToList()) { t.Play(); n++; }
			return n;
		}
		public static int PauseAll() { int n = 0; foreach (var t in DOTweenDriver.Alive().ToList()) { t.Pause(); n++; } return n; }
		public static int PlayAll() { int n = 0; foreach (var t in DOTweenDriver.Alive().ToList()) { t.Play(); n++; } return n; }
		public static int Restart(object targetOrId, bool includeDelay = true)
		{
			int n = 0;
			foreach (var t in DOTweenDriver.Alive().Where(t => Matches(t, targetOrId)).ToList()) { t.Restart(includeDelay); n++; }
			return n;
		}

		/// <summary>Whether a tween with this id or target is alive (and, if asked, playing).</summary>
		public static bool IsTweening(object targetOrId, bool alsoCheckIfIsPlaying = false)
		{
			return DOTweenDriver.Alive().Any(t => Matches(t, targetOrId) && !t.m_complete && (!alsoCheckIfIsPlaying || t.m_playing));
		}
		public static int TotalPlayingTweens() { return DOTweenDriver.Alive().Count(t => t.m_playing); }
	}
}
