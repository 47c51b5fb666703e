/*
 * Unity property attribute that stores a minimum and maximum, set only by its constructor and
 * read-only to other code.
 */
using UnityEngine;

namespace AM
{
    public class MinMaxSliderAttribute : PropertyAttribute
    {
        public float Min { get; private set; }
        public float Max { get; private set; }

        public MinMaxSliderAttribute(float min, float max)
        {
            Min = min;
            Max = max;
        }
    }
}
