// Stand-in for FingersGestures' (DigitalRubyShared) GestureTouch, GestureRecognizerState, the state-updated delegate and
// the swipe enums: the types the recognizers are made of. The state and swipe enums carry the members and values of the
// copies in game/DigitalRubyShared/ (those copies can't be the recognizers' own: this project doesn't see the game).
namespace DigitalRubyShared
{
	/// <summary>A finger on the screen, in screen pixels.</summary>
	public struct GestureTouch
	{
		public GestureTouch(int id, float x, float y, float previousX, float previousY)
		{
			Id = id; X = x; Y = y; PreviousX = previousX; PreviousY = previousY;
		}

		public int Id { get; }
		public float X { get; }
		public float Y { get; }
		public float PreviousX { get; }
		public float PreviousY { get; }
	}

	public enum GestureRecognizerState
	{
		Possible = 0x01,
		Began = 0x02,
		Executing = 0x04,
		Ended = 0x08,
		EndPending = 0x010,
		Failed = 0x20
	}

	public delegate void GestureRecognizerStateUpdatedDelegate(GestureRecognizer gesture);

	public enum SwipeGestureRecognizerDirection
	{
		Left,
		Right,
		Down,
		Up,
		Any
	}

	public enum SwipeGestureRecognizerEndMode
	{
		EndImmediately,
		EndContinusously,
		EndWhenTouchEnds
	}
}
