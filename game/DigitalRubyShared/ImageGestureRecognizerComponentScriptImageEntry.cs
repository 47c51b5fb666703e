using System;
using UnityEngine;

namespace DigitalRubyShared
{
    /// <summary>
    /// Image entry
    /// </summary>
    [Serializable]
    public struct ImageGestureRecognizerComponentScriptImageEntry
    {
        /// <summary>
        /// Key
        /// </summary>
        [Tooltip("Key")]
        public string Key;

        /// <summary>
        /// Padding, makes it easier to score high
        /// </summary>
        [Range(0.0f, 0.5f)]
        [Tooltip("Score padding, makes it easier to match")]
        public float ScorePadding;

        /// <summary>
        /// Images - each line is an alpha 8x8 image with each byte of the ulong representing a value between 0 and 255
        /// </summary>
        [TextArea(1, 8)]
        [Tooltip("Comma separated list of hex format ulong for each row, separated by newlines.")]
        public string Images;
    }
}
