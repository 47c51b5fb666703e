#pragma warning disable

namespace DigitalRubyShared
{
    /// <summary>
    /// Touch phases.
    /// </summary>
    public enum TouchPhase
    {
		
        /// <summary>
        /// Unknown
        /// </summary>
        Unknown,
		
        /// <summary>
        /// A finger touched the screen.
        /// </summary>
        Began,
		
        /// <summary>
        /// A finger is touching the screen but hasn't moved.
        /// </summary>
        Stationary,
		
        /// <summary>
        /// A finger moved on the screen.
        /// </summary>
        Moved,
		
        /// <summary>
        /// A finger was lifted from the screen. This is the final phase of a touch.
        /// </summary>
        Ended,
		
        /// <summary>
        /// The system cancelled tracking for the touch, as when (for example) the user puts the device to her face.
        /// </summary>
        Cancelled
    }
}
