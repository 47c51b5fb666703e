using System;
using UnityEngine;

namespace DigitalRubyShared
{
    /// <summary>
    /// D-Pad item flags
    /// </summary>
    [Flags]
    public enum FingersDPadItem
    {
        /// <summary>
        /// None
        /// </summary>
        None = 0x00,

        /// <summary>
        /// Up
        /// </summary>
        Up = 0x01,

        /// <summary>
        /// Right
        /// </summary>
        Right = 0x02,

        /// <summary>
        /// Down
        /// </summary>
        Down = 0x04,

        /// <summary>
        /// Left
        /// </summary>
        Left = 0x08,

        /// <summary>
        /// Center
        /// </summary>
        Center = 0x10
    }
}
