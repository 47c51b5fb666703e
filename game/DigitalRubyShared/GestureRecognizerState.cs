#pragma warning disable

namespace DigitalRubyShared
{
    /// <summary>
    /// Gesture recognizer state
    /// </summary>
    public enum GestureRecognizerState
    {
        /// <summary>
        /// A gesture is not being tracked
        /// </summary>
        Possible = 0x01,

        /// <summary>
        /// A gesture started being tracked
        /// </summary>
        Began = 0x02,

        /// <summary>
        /// A gesture is being tracked
        /// </summary>
        Executing = 0x04,

        /// <summary>
        /// A gesture ended
        /// </summary>
        Ended = 0x08,

        /// <summary>
        /// A gesture has pending end
        /// </summary>
        EndPending = 0x010,

        /// <summary>
        /// A gesture has failed
        /// </summary>
        Failed = 0x20
    }
}
