using UnityEngine;

#pragma warning disable

namespace DigitalRubyShared
{
    /// <summary>
    /// Swipe gesture direction
    /// </summary>
    public enum SwipeGestureRecognizerDirection
    {
        /// <summary>
        /// Left
        /// </summary>
        Left,

        /// <summary>
        /// Right
        /// </summary>
        Right,

        /// <summary>
        /// Down
        /// </summary>
        Down,

        /// <summary>
        /// Up
        /// </summary>
        Up,

        /// <summary>
        /// Any
        /// </summary>
        Any
    }

    /// <summary>
    /// How the swipe gesture should handle ending it's gesture processing
    /// </summary>
    public enum SwipeGestureRecognizerEndMode
    {
        /// <summary>
        /// End state immediately follows a successful swipe
        /// </summary>
        EndImmediately,

        /// <summary>
        /// Continue state if swiping continues to update past initial end when swipe is maintained
        /// </summary>
        EndContinusously,

        /// <summary>
        /// End state only happens when touches end
        /// </summary>
        EndWhenTouchEnds
    }
}
