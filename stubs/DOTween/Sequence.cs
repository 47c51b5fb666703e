// Stand-in for DOTween's Sequence: a timeline of tweens, intervals and callbacks. Appended parts run one after another,
// joined and inserted ones at their set times; the sequence moves its parts as its own (eased, looped) time passes, each
// part taking its start value when the sequence reaches it, and fires the callbacks it passes. Parts belong to the
// sequence: the driver no longer runs them on their own, and killing the sequence kills them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DG.Tweening
{
	public sealed class Sequence : Tween
	{
		sealed class Part { public float start; public Tween tween; public TweenCallback callback; public bool fired; }

		readonly List<Part> m_parts = new List<Part>();
		List<Part> m_sorted;
		float m_lastStart, m_intervalEnd, m_time;

		internal Sequence() : base(0f, Ease.Linear) { }

		internal Sequence AddTween(float at, Tween tween)
		{
			if (tween == null || tween == this || tween.m_owner != null || !tween.m_active) return this;
			tween.m_owner = this;
			if (tween.m_loops < 0) tween.m_loops = 1;
			AddPart(new Part { start = at, tween = tween });
			m_lastStart = at;
			return this;
		}

		internal Sequence AddCallback(float at, TweenCallback callback)
		{
			if (callback == null) return this;
			AddPart(new Part { start = at, callback = callback });
			m_lastStart = at;
			return this;
		}

		void AddPart(Part part) { m_parts.Add(part); m_sorted = null; Recalculate(); }

		internal Sequence DoAppend(Tween tween) { return AddTween(m_duration, tween); }
		internal Sequence DoJoin(Tween tween) { return AddTween(m_lastStart, tween); }
		internal Sequence DoPrepend(Tween tween)
		{
			if (tween == null || tween.m_owner != null || !tween.m_active) return this;
			Shift(tween.Span);
			return AddTween(0f, tween);
		}
		internal Sequence DoAppendInterval(float interval)
		{
			m_lastStart = m_duration;
			m_intervalEnd = m_duration + interval;
			Recalculate();
			return this;
		}
		internal Sequence DoPrependInterval(float interval) { Shift(interval); m_lastStart = 0f; return this; }
		internal Sequence DoAppendCallback(TweenCallback callback) { return AddCallback(m_duration, callback); }
		internal Sequence DoPrependCallback(TweenCallback callback) { return AddCallback(0f, callback); }

		void Shift(float by)
		{
			foreach (var p in m_parts) p.start += by;
			m_intervalEnd += by;
			Recalculate();
		}

		/// <summary>The sequence lasts until its last part (or interval) ends.</summary>
		internal void Recalculate()
		{
			float end = m_intervalEnd;
			foreach (var p in m_parts) end = Math.Max(end, p.start + (p.tween != null ? p.tween.Span : 0f));
			m_duration = end;
		}

		List<Part> Sorted() { return m_sorted ?? (m_sorted = m_parts.OrderBy(p => p.start).ToList()); }

		internal override void RenderLoop(int loop, float local, bool fire)
		{
			float to = m_duration > 0 ? Eased(Directional(loop, local) / m_duration) * m_duration : 0f;
			RenderParts(to, fire && !m_quietParts);
		}

		internal override void BeginLoop(int loop)
		{
			// A restarting loop first sends its parts back to their starts; a yoyo loop runs back from where it is.
			if (m_loopType != LoopType.Yoyo) RenderParts(0f, false);
			if (Directional(loop, 0f) == 0f) foreach (var p in m_parts) p.fired = false;
		}

		void RenderParts(float to, bool fire)
		{
			float from = m_time;
			m_time = to;
			var parts = Sorted();
			if (to >= from)
			{
				foreach (var p in parts)
				{
					if (!m_active) return;
					if (p.callback != null)
					{
						if (!p.fired && p.start <= to) { p.fired = true; if (fire) p.callback(); }
						continue;
					}
					if (to >= p.start) RenderPart(p.tween, to - p.start, fire);
				}
			}
			else
			{
				for (int i = parts.Count - 1; i >= 0; i--)
				{
					var p = parts[i];
					if (p.callback != null) { if (p.start > to) p.fired = false; continue; }
					if (p.tween.m_started) RenderPart(p.tween, Math.Max(0f, to - p.start), false);
				}
			}
		}

		static void RenderPart(Tween tween, float local, bool fire)
		{
			if (!tween.m_active) return;
			float at = local - tween.m_delay;
			if (at < 0f) { if (!tween.m_started) return; at = 0f; }
			float full = tween.m_duration * Math.Max(1, tween.m_loops);
			if (at >= full) { if (tween.m_complete) return; at = full; }
			tween.m_delayElapsed = tween.m_delay;
			tween.MoveTo(at, fire);
		}

		internal override void OnKilled()
		{
			foreach (var p in m_parts) p.tween?.Kill();
		}
	}
}
