// Stand-in for FingersGestures' DigitalRubyShared.LongPressGestureRecognizer: begins once a finger has been held for
// MinimumDurationSeconds, executes while it moves, ends when it lifts; lifting or moving over 0.35 units before it began
// fails it.
namespace DigitalRubyShared
{
	public class LongPressGestureRecognizer : GestureRecognizer
	{
		const float ThresholdUnits = 0.35f;

		public float MinimumDurationSeconds { get; set; } = 0.6f;

		bool Running { get { return State == GestureRecognizerState.Began || State == GestureRecognizerState.Executing; } }

		internal override void Tick()
		{
			if (State == GestureRecognizerState.Possible && TrackedCount > 0 && Now - StartTime >= MinimumDurationSeconds)
				SetState(GestureRecognizerState.Began);
		}

		protected override void OnTouchMoved()
		{
			if (Running) { SetState(GestureRecognizerState.Executing); return; }
			float max = UnitsToPixels(ThresholdUnits);
			if (DistanceX * DistanceX + DistanceY * DistanceY > max * max) Finish(GestureRecognizerState.Failed);
		}

		protected override void OnTouchEnded()
		{
			Finish(Running ? GestureRecognizerState.Ended : GestureRecognizerState.Failed);
		}
	}
}
