// Stand-in for DOTween's DOVirtual: tweens of a plain value handed to a callback (Float, Int, Vector3, Color), a call
// after a delay (DelayedCall), and an ease applied to a value (EasedValue).
using UnityEngine;

namespace DG.Tweening
{
	public static class DOVirtual
	{
		public static Tweener Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate)
		{
			float v = from;
			return DOTween.To(() => v, x => { v = x; onVirtualUpdate(x); }, to, duration).ChangeStartValue(from);
		}
		public static Tweener Int(int from, int to, float duration, TweenCallback<int> onVirtualUpdate)
		{
			int v = from;
			return DOTween.To(() => v, x => { v = x; onVirtualUpdate(x); }, to, duration).ChangeStartValue(from);
		}
		public static Tweener Vector3(Vector3 from, Vector3 to, float duration, TweenCallback<Vector3> onVirtualUpdate)
		{
			var v = from;
			return DOTween.To(() => v, x => { v = x; onVirtualUpdate(x); }, to, duration).ChangeStartValue(from);
		}
		public static Tweener Color(Color from, Color to, float duration, TweenCallback<Color> onVirtualUpdate)
		{
			var v = from;
			return DOTween.To(() => v, x => { v = x; onVirtualUpdate(x); }, to, duration).ChangeStartValue(from);
		}

		/// <summary>Calls back once the delay has passed (unscaled time unless ignoreTimeScale is false).</summary>
		public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
		{
			var s = DOTween.Sequence().AppendInterval(delay).AppendCallback(callback);
			s.m_independentUpdate = ignoreTimeScale;
			return s;
		}

		public static float EasedValue(float from, float to, float lifetimePercentage, Ease easeType)
		{
			return from + (to - from) * EaseManager.Evaluate(easeType, lifetimePercentage, 1f, 1.70158f, 0f);
		}
		public static float EasedValue(float from, float to, float lifetimePercentage, AnimationCurve easeCurve)
		{
			return from + (to - from) * easeCurve.Evaluate(lifetimePercentage);
		}
	}
}
