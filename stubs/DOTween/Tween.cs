// Stand-in for DOTween's tweens (DG.Tweening.Tween, Tweener, TweenCallback): driven from the frame loop by a hidden
// MonoBehaviour. A tween waits out its delay, then moves over its duration (game time, or unscaled time once
// SetUpdate(true)) with its ease applied, loops as set (Restart, Yoyo, Incremental; -1 = forever), reaches its end value
// and fires its callbacks (OnStart, OnUpdate, OnStepComplete, OnComplete, OnKill). A completed tween is killed unless
// SetAutoKill(false). Tweens inside a Sequence are driven by the sequence instead.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
	public delegate void TweenCallback();
	public delegate void TweenCallback<in T>(T value);
	public delegate float EaseFunction(float time, float duration, float overshootOrAmplitude, float period);

	public abstract class Tween
	{
		public object id;
		public object target;
		public float timeScale = 1f;
		public bool isBackwards;
		public TweenCallback onPlay, onPause, onRewind, onUpdate, onStepComplete, onComplete, onKill;
		internal TweenCallback onStart;

		internal float m_duration;
		internal float m_delay, m_delayElapsed;
		internal int m_loops = 1;
		internal LoopType m_loopType = LoopType.Restart;
		internal float m_position;
		internal bool m_active = true, m_playing = true, m_complete, m_started, m_autoKill = true;
		internal bool m_independentUpdate;
		internal Ease m_ease;
		internal AnimationCurve m_easeCurve;
		internal EaseFunction m_easeFunction;
		internal float m_overshoot = 1.70158f, m_period;
		internal Sequence m_owner;

		internal Tween(float duration, Ease ease) { m_duration = duration; m_ease = ease; DOTweenDriver.Add(this); }

		public float fullPosition { get { return m_position; } set { this.Goto(value, m_playing); } }
		internal bool Infinite { get { return m_loops < 0; } }
		internal float FullDuration { get { return Infinite ? float.PositiveInfinity : m_duration * m_loops; } }
		/// <summary>The time the tween takes inside a sequence: its delay, then all its loops (endless loops count once).</summary>
		internal float Span { get { return m_delay + m_duration * Math.Max(1, m_loops); } }

		/// <summary>Captures the values the tween starts from (the first time it moves).</summary>
		internal virtual void Startup() { }
		/// <summary>Shows the tween at a time inside one of its loops (0..duration).</summary>
		internal abstract void RenderLoop(int loop, float local, bool fire);
		/// <summary>Called when a new loop begins (after the previous one has been rendered to its end).</summary>
		internal virtual void BeginLoop(int loop) { }
		internal virtual void OnKilled() { }

		internal float Directional(int loop, float local) { return m_loopType == LoopType.Yoyo && (loop & 1) == 1 ? m_duration - local : local; }
		internal float Eased(float fraction) { return EaseManager.Evaluate(this, fraction); }
		int LoopOf(float position)
		{
			if (!Infinite && position >= FullDuration) return m_loops - 1;
			return m_duration > 0 ? (int)Math.Floor(position / m_duration) : 0;
		}

		/// <summary>One frame of the driver: the delay first, then the time left moves the tween.</summary>
		internal void Update(float deltaTime)
		{
			if (!m_active || !m_playing || m_complete) return;
			deltaTime *= timeScale * DOTween.timeScale;
			if (m_delayElapsed < m_delay)
			{
				m_delayElapsed += deltaTime;
				if (m_delayElapsed < m_delay) return;
				deltaTime = m_delayElapsed - m_delay;
				m_delayElapsed = m_delay;
			}
			MoveTo(m_position + deltaTime, true);
		}

		/// <summary>Moves the tween to a position (0 .. all loops' time), rendering each loop passed and firing the callbacks met.</summary>
		internal void MoveTo(float to, bool fire)
		{
			if (!m_active) return;
			Startup();
			if (!m_started)
			{
				m_started = true;
				if (fire) onStart?.Invoke();
				if (!m_active) return;
			}
			to = Math.Max(0f, Math.Min(to, FullDuration));
			if (m_duration <= 0f)
			{
				RenderLoop(Infinite ? 0 : m_loops - 1, 0f, fire);
				m_position = 0f;
				if (fire) onUpdate?.Invoke();
				if (!Infinite && !m_complete) Finish(fire);
				return;
			}
			int fromLoop = LoopOf(m_position), toLoop = LoopOf(to);
			if (to >= m_position)
			{
				for (int k = fromLoop; k < toLoop; k++)
				{
					RenderLoop(k, m_duration, fire);
					m_position = (k + 1) * m_duration;
					if (fire) onStepComplete?.Invoke();
					if (!m_active || m_position != (k + 1) * m_duration) return;
					BeginLoop(k + 1);
				}
			}
			else m_complete = false;
			RenderLoop(toLoop, to - toLoop * m_duration, fire);
			m_position = to;
			if (fire) onUpdate?.Invoke();
			if (!Infinite && to >= FullDuration && !m_complete && m_active) Finish(fire);
		}

		internal void Finish(bool fire)
		{
			m_complete = true;
			m_playing = false;
			if (fire)
			{
				onStepComplete?.Invoke();
				onComplete?.Invoke();
			}
			if (m_autoKill && m_owner == null && m_complete) KillTween();
		}

		/// <summary>Kills the tween (after sending it to its end if complete is true): it stops for good and fires OnKill. Called as
		/// TweenExtensions.Kill, DOTween's own form.</summary>
		internal void KillTween(bool complete = false)
		{
			if (!m_active) return;
			if (complete && !m_complete && !Infinite) { m_delayElapsed = m_delay; MoveTo(FullDuration, true); if (!m_active) return; }
			m_active = false;
			m_playing = false;
			OnKilled();
			onKill?.Invoke();
		}

		/// <summary>Sends the tween to its end at once (no effect on endless loops), firing its OnComplete; a sequence's own
		/// callbacks and those of its parts passed on the way fire only if withCallbacks.</summary>
		public void Complete(bool withCallbacks)
		{
			if (!m_active || m_complete || Infinite) return;
			m_delayElapsed = m_delay;
			m_quietParts = !withCallbacks;
			try { MoveTo(FullDuration, true); }
			finally { m_quietParts = false; }
		}
		/// <summary>While completing without callbacks: the parts of a sequence move silently.</summary>
		internal bool m_quietParts;
	}

	public abstract class Tweener : Tween
	{
		internal Tweener(float duration) : base(duration, DOTween.defaultEaseType) { }

		/// <summary>Sets a new start value (and, if newDuration > 0, a new duration); the end value stays.</summary>
		public abstract Tweener ChangeStartValue(object newStartValue, float newDuration = -1f);
		/// <summary>Sets a new end value (and, if newDuration > 0, a new duration); snapStartValue starts it again from the target's current value.</summary>
		public abstract Tweener ChangeEndValue(object newEndValue, float newDuration = -1f, bool snapStartValue = false);
		public Tweener ChangeEndValue(object newEndValue, bool snapStartValue) { return ChangeEndValue(newEndValue, -1f, snapStartValue); }
		public abstract Tweener ChangeValues(object newStartValue, object newEndValue, float newDuration = -1f);

		internal bool m_relative, m_speedBased;
		internal abstract void SetFrom(bool isRelative);
	}

	/// <summary>The hidden object that runs the tweens each frame.</summary>
	internal sealed class DOTweenDriver : MonoBehaviour
	{
		static DOTweenDriver s_driver;
		static readonly List<Tween> s_tweens = new List<Tween>();

		internal static void Add(Tween tween)
		{
			if (!s_driver)
			{
				// A new world (or the first tween): tweens of the old one are gone with their driver.
				s_tweens.Clear();
				var go = new GameObject("[DOTween]");
				DontDestroyOnLoad(go);
				s_driver = go.AddComponent<DOTweenDriver>();
			}
			if (tween != null) s_tweens.Add(tween);
		}

		/// <summary>The tweens the driver runs (those not inside a sequence), alive or not yet removed.</summary>
		internal static List<Tween> Tweens { get { return s_tweens; } }
		internal static IEnumerable<Tween> Alive()
		{
			// Without its driver the world the tweens ran in is gone (EngineLoop.Reset), and so are they.
			if (!s_driver) { s_tweens.Clear(); yield break; }
			foreach (var t in s_tweens.ToArray()) if (t.m_active && t.m_owner == null) yield return t;
		}

		/// <summary>A yield instruction (a coroutine on the driver) that ends once the condition holds.</summary>
		internal static Coroutine WaitUntil(Func<bool> done)
		{
			if (!s_driver) Add(null);
			return s_driver.StartCoroutine(Wait(done));
		}
		static IEnumerator Wait(Func<bool> done) { while (!done()) yield return null; }

		/// <summary>Moves each tween on. Like DOTween's safe mode, a tween whose target object was destroyed, or whose
		/// setter or callback throws, is killed (with a warning) instead of stopping the others.</summary>
		private void Update()
		{
			foreach (var tween in s_tweens.ToArray())
			{
				if (tween.m_owner != null || !tween.m_active) continue;
				try
				{
					if (tween.target is UnityEngine.Object o && o == null) { tween.Kill(); continue; }
					tween.Update(tween.m_independentUpdate ? Time.unscaledDeltaTime : Time.deltaTime);
				}
				catch (Exception e)
				{
					Debug.LogWarning("DOTween: a tween was killed because it threw: " + e);
					tween.m_active = false;
					tween.m_playing = false;
				}
			}
			s_tweens.RemoveAll(t => !t.m_active || t.m_owner != null);
		}
	}
}
