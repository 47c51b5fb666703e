/*
 * Receives tap, double-tap and hold gestures, and the hold handlers return a bool result.
 */
using DigitalRubyShared;


public interface IMetaSceneInputReceiver
{
    void OnDoubleTap();
    void OnSingleTap ();
    bool OnHoldTapBegin(DigitalRubyShared.GestureRecognizer gesture);
    bool OnHoldTapEnd();
}
