// Stand-in for DOTween's enums (Ease, LoopType, RotateMode, UpdateType, ScrambleMode, TweenType) and its ease
// equations: each ease maps a tween's position (0..1) to the share of the change it shows, by the usual curves
// (sine, power, exponential, circular, elastic, back with its overshoot, bounce); a tween may also ease by an
// AnimationCurve or its own EaseFunction.
using System;
using UnityEngine;

namespace DG.Tweening
{
	public enum Ease
	{
		Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
		InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo, InCirc, OutCirc, InOutCirc,
		InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack, InBounce, OutBounce, InOutBounce,
		Flash, InFlash, OutFlash, InOutFlash, INTERNAL_Zero, INTERNAL_Custom
	}

	public enum LoopType { Restart, Yoyo, Incremental }
	public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }
	public enum UpdateType { Normal, Late, Fixed, Manual }
	public enum ScrambleMode { None, All, Uppercase, Lowercase, Numerals, Custom }
	public enum TweenType { Tweener, Sequence, Callback }
	public enum AxisConstraint { None = 0, X = 2, Y = 4, Z = 8, W = 16 }

	public static class EaseManager
	{
		const float HalfPi = (float)(Math.PI / 2), TwoPi = (float)(Math.PI * 2);

		internal static float Evaluate(Tween t, float fraction)
		{
			if (t.m_easeFunction != null) return t.m_easeFunction(fraction, 1f, t.m_overshoot, t.m_period);
			if (t.m_easeCurve != null) return t.m_easeCurve.Evaluate(fraction);
			return Evaluate(t.m_ease, fraction, t.m_overshoot, t.m_period);
		}

		/// <summary>The share of the change shown at a position (0..1) of the tween.</summary>
		public static float Evaluate(Ease ease, float time, float duration, float overshootOrAmplitude, float period)
		{
			return Evaluate(ease, duration > 0 ? time / duration : 1f, overshootOrAmplitude, period);
		}

		static float Evaluate(Ease ease, float x, float s, float period)
		{
			if (x <= 0f) return ease == Ease.INTERNAL_Zero ? 1f : 0f;
			if (x >= 1f) return 1f;
			switch (ease)
			{
				case Ease.Unset: return DOTween.defaultEaseType == Ease.Unset ? x : Evaluate(DOTween.defaultEaseType, x, s, period);
				case Ease.Linear: return x;
				case Ease.InSine: return 1f - Mathf.Cos(x * HalfPi);
				case Ease.OutSine: return Mathf.Sin(x * HalfPi);
				case Ease.InOutSine: return -0.5f * (Mathf.Cos(Mathf.PI * x) - 1f);
				case Ease.InQuad: return x * x;
				case Ease.OutQuad: return -x * (x - 2f);
				case Ease.InOutQuad: return x < 0.5f ? 2f * x * x : -2f * x * x + 4f * x - 1f;
				case Ease.InCubic: return x * x * x;
				case Ease.OutCubic: { float y = x - 1f; return y * y * y + 1f; }
				case Ease.InOutCubic: return x < 0.5f ? 4f * x * x * x : 1f + 4f * (x - 1f) * (x - 1f) * (x - 1f);
				case Ease.InQuart: return x * x * x * x;
				case Ease.OutQuart: { float y = x - 1f; return 1f - y * y * y * y; }
				case Ease.InOutQuart: return x < 0.5f ? 8f * x * x * x * x : 1f - 8f * (x - 1f) * (x - 1f) * (x - 1f) * (x - 1f);
				case Ease.InQuint: return x * x * x * x * x;
				case Ease.OutQuint: { float y = x - 1f; return y * y * y * y * y + 1f; }
				case Ease.InOutQuint: return x < 0.5f ? 16f * x * x * x * x * x : 1f + 16f * (x - 1f) * (x - 1f) * (x - 1f) * (x - 1f) * (x - 1f);
				case Ease.InExpo: return Mathf.Pow(2f, 10f * (x - 1f));
				case Ease.OutExpo: return 1f - Mathf.Pow(2f, -10f * x);
				case Ease.InOutExpo: return x < 0.5f ? 0.5f * Mathf.Pow(2f, 20f * x - 10f) : 1f - 0.5f * Mathf.Pow(2f, -20f * x + 10f);
				case Ease.InCirc: return 1f - Mathf.Sqrt(1f - x * x);
				case Ease.OutCirc: return Mathf.Sqrt(1f - (x - 1f) * (x - 1f));
				case Ease.InOutCirc: return x < 0.5f ? 0.5f * (1f - Mathf.Sqrt(1f - 4f * x * x)) : 0.5f * (Mathf.Sqrt(1f - (2f * x - 2f) * (2f * x - 2f)) + 1f);
				case Ease.InElastic: return -Elastic(1f - x, s, period) + 1f;
				case Ease.OutElastic: return Elastic(x, s, period);
				case Ease.InOutElastic: return x < 0.5f ? 0.5f * (1f - Elastic(1f - 2f * x, s, period)) : 0.5f * Elastic(2f * x - 1f, s, period) + 0.5f;
				case Ease.InBack: return x * x * ((s + 1f) * x - s);
				case Ease.OutBack: { float y = x - 1f; return y * y * ((s + 1f) * y + s) + 1f; }
				case Ease.InOutBack:
				{
					float k = s * 1.525f;
					if (x < 0.5f) { float y = 2f * x; return 0.5f * (y * y * ((k + 1f) * y - k)); }
					{ float y = 2f * x - 2f; return 0.5f * (y * y * ((k + 1f) * y + k) + 2f); }
				}
				case Ease.InBounce: return 1f - Bounce(1f - x);
				case Ease.OutBounce: return Bounce(x);
				case Ease.InOutBounce: return x < 0.5f ? 0.5f * (1f - Bounce(1f - 2f * x)) : 0.5f * Bounce(2f * x - 1f) + 0.5f;
				// Every flash ease eases linearly in this stub; DOTween's Flash, InFlash, OutFlash
				// and InOutFlash eases make the value blink back and forth.
				case Ease.Flash: case Ease.InFlash: case Ease.OutFlash: case Ease.InOutFlash: return x;
				case Ease.INTERNAL_Zero: return 1f;
				default: return x;
			}
		}

		/// <summary>Out-elastic: overshoots and settles with decaying waves (amplitude at least 1, period default 0.3).</summary>
		static float Elastic(float x, float amplitude, float period)
		{
			if (x <= 0f) return 0f;
			if (x >= 1f) return 1f;
			if (period <= 0f) period = 0.3f;
			float a = Math.Max(1f, amplitude == 1.70158f ? 1f : amplitude);
			float shift = period / TwoPi * Mathf.Asin(1f / a);
			return a * Mathf.Pow(2f, -10f * x) * Mathf.Sin((x - shift) * TwoPi / period) + 1f;
		}

		static float Bounce(float x)
		{
			if (x < 1f / 2.75f) return 7.5625f * x * x;
			if (x < 2f / 2.75f) { x -= 1.5f / 2.75f; return 7.5625f * x * x + 0.75f; }
			if (x < 2.5f / 2.75f) { x -= 2.25f / 2.75f; return 7.5625f * x * x + 0.9375f; }
			x -= 2.625f / 2.75f; return 7.5625f * x * x + 0.984375f;
		}
	}
}
