// Stand-in for FingersGestures' DigitalRubyShared.PanGestureRecognizer: begins when the finger has moved 0.2 units,
// executes on every further move, ends when it lifts (a finger lifted before moving that far does nothing).
namespace DigitalRubyShared
{
	public class PanGestureRecognizer : GestureRecognizer
	{
		const float ThresholdUnits = 0.2f;

		bool Running { get { return State == GestureRecognizerState.Began || State == GestureRecognizerState.Executing; } }

		protected override void OnTouchMoved()
		{
			if (Running) { SetState(GestureRecognizerState.Executing); return; }
			float min = UnitsToPixels(ThresholdUnits);
			if (DistanceX * DistanceX + DistanceY * DistanceY >= min * min) SetState(GestureRecognizerState.Began);
		}

		protected override void OnTouchEnded()
		{
			if (Running) Finish(GestureRecognizerState.Ended);
			else if (TrackedCount <= 1) Reset();
		}
	}
}
