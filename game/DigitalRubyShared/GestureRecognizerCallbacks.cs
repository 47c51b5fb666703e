using System.Collections.Generic;

#pragma warning disable

namespace DigitalRubyShared
{
    /// <summary>
    /// Signature for a gesture state updated with touches callback
    /// </summary>
    /// <param name="gesture">Gesture recognizer that is calling the callback</param>
    /// <param name="touches">Touches that affected the gesture position - may be null or empty</param>
    public delegate void GestureRecognizerUpdated(GestureRecognizer gesture, ICollection<GestureTouch> touches);

    /// <summary>
    /// Signature for a gesture state updated callback
    /// </summary>
    /// <param name="gesture">Gesture recognizer that is calling the callback</param>
    public delegate void GestureRecognizerStateUpdatedDelegate(GestureRecognizer gesture);
}
