// Stand-in for FingersGestures' DigitalRubyShared.TapGestureRecognizer: ends after NumberOfTapsRequired quick taps
// (each down and up within 0.35 s, the finger moving less than 0.3 units, the next tap starting within 0.35 s); a finger
// that moves or stays too long fails it.
namespace DigitalRubyShared
{
	public class TapGestureRecognizer : GestureRecognizer
	{
		const float ThresholdSeconds = 0.35f;
		const float ThresholdUnits = 0.3f;

		int m_taps;
		float m_lastTapEnd;
		float m_downX, m_downY, m_downTime;

		public int NumberOfTapsRequired { get; set; } = 1;

		protected override void OnReset() { m_taps = 0; }

		protected override void OnTouchBegan()
		{
			if (m_taps > 0 && Now - m_lastTapEnd > ThresholdSeconds) m_taps = 0;
			m_downX = FocusX; m_downY = FocusY; m_downTime = Now;
		}

		protected override void OnTouchMoved()
		{
			if (MovedTooFar()) Finish(GestureRecognizerState.Failed);
		}

		protected override void OnTouchEnded()
		{
			if (MovedTooFar() || Now - m_downTime > ThresholdSeconds) { Finish(GestureRecognizerState.Failed); return; }
			m_lastTapEnd = Now;
			if (++m_taps >= NumberOfTapsRequired) Finish(GestureRecognizerState.Ended);
		}

		internal override void Tick()
		{
			// Waiting for the next tap of a multi-tap that doesn't come.
			if (m_taps > 0 && TrackedCount == 0 && Now - m_lastTapEnd > ThresholdSeconds) Finish(GestureRecognizerState.Failed);
		}

		bool MovedTooFar()
		{
			float dx = FocusX - m_downX, dy = FocusY - m_downY, max = UnitsToPixels(ThresholdUnits);
			return dx * dx + dy * dy > max * max;
		}
	}
}
