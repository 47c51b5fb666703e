// Stand-in for FingersGestures' DigitalRubyShared.SwipeGestureRecognizer: a finger that travels MinimumDistanceUnits at
// MinimumSpeedUnits or faster, one axis outweighing the other DirectionThreshold times, swipes in that direction
// (EndDirection). It ends as soon as that holds (EndImmediately, EndContinusously) or when the finger lifts
// (EndWhenTouchEnds); it fails when the finger lifts without a swipe or the swipe is not in Direction.
using System;

namespace DigitalRubyShared
{
	public class SwipeGestureRecognizer : GestureRecognizer
	{
		public SwipeGestureRecognizerDirection Direction { get; set; } = SwipeGestureRecognizerDirection.Any;
		public SwipeGestureRecognizerEndMode EndMode { get; set; } = SwipeGestureRecognizerEndMode.EndWhenTouchEnds;
		public float MinimumDistanceUnits { get; set; } = 1.0f;
		public float MinimumSpeedUnits { get; set; } = 3.0f;
		public float DirectionThreshold { get; set; } = 1.5f;
		public SwipeGestureRecognizerDirection EndDirection { get; private set; } = SwipeGestureRecognizerDirection.Any;

		protected override void OnTouchMoved()
		{
			if (EndMode != SwipeGestureRecognizerEndMode.EndWhenTouchEnds && TryRecognize(out var direction)) End(direction);
		}

		protected override void OnTouchEnded()
		{
			if (TryRecognize(out var direction)) End(direction);
			else Finish(GestureRecognizerState.Failed);
		}

		void End(SwipeGestureRecognizerDirection direction)
		{
			EndDirection = direction;
			bool wanted = Direction == SwipeGestureRecognizerDirection.Any || Direction == direction;
			Finish(wanted ? GestureRecognizerState.Ended : GestureRecognizerState.Failed);
		}

		bool TryRecognize(out SwipeGestureRecognizerDirection direction)
		{
			direction = SwipeGestureRecognizerDirection.Any;
			float dx = DistanceX, dy = DistanceY;
			float distance = (float)Math.Sqrt(dx * dx + dy * dy);
			if (distance <= 0f || distance < UnitsToPixels(MinimumDistanceUnits)) return false;
			float elapsed = Now - StartTime;
			if (elapsed > 0f && distance / elapsed < UnitsToPixels(MinimumSpeedUnits)) return false;
			if (Math.Abs(dx) >= Math.Abs(dy) * DirectionThreshold) direction = dx > 0f ? SwipeGestureRecognizerDirection.Right : SwipeGestureRecognizerDirection.Left;
			else if (Math.Abs(dy) >= Math.Abs(dx) * DirectionThreshold) direction = dy > 0f ? SwipeGestureRecognizerDirection.Up : SwipeGestureRecognizerDirection.Down;
			else return false;
			return true;
		}
	}
}
