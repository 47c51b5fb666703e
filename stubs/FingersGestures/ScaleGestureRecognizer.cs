// Stand-in for FingersGestures' DigitalRubyShared.ScaleGestureRecognizer: two fingers moving apart or together. It
// begins on their first move, executes on later ones, with ScaleMultiplier the change of their distance since the last
// update (2 = twice as far apart); it ends when one lifts.
using System;

namespace DigitalRubyShared
{
	public class ScaleGestureRecognizer : GestureRecognizer
	{
		float m_lastDistance;

		public ScaleGestureRecognizer()
		{
			MinimumNumberOfTouchesToTrack = 2;
			MaximumNumberOfTouchesToTrack = 2;
		}

		public float ScaleMultiplier { get; private set; } = 1f;

		bool Running { get { return State == GestureRecognizerState.Began || State == GestureRecognizerState.Executing; } }

		protected override void OnReset() { ScaleMultiplier = 1f; m_lastDistance = 0f; }

		protected override void OnTouchBegan()
		{
			if (TrackedCount == 2) m_lastDistance = Spread();
		}

		protected override void OnTouchMoved()
		{
			if (TrackedCount != 2) return;
			float distance = Spread();
			ScaleMultiplier = m_lastDistance > 0f && distance > 0f ? distance / m_lastDistance : 1f;
			m_lastDistance = distance;
			SetState(Running ? GestureRecognizerState.Executing : GestureRecognizerState.Began);
		}

		protected override void OnTouchEnded()
		{
			if (Running) Finish(GestureRecognizerState.Ended);
			else if (TrackedCount <= 1) Reset();
		}

		float Spread()
		{
			var a = CurrentTrackedTouches[0];
			var b = CurrentTrackedTouches[1];
			return (float)Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));
		}
	}
}
