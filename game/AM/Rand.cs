using System;
using System.Collections.Generic;

namespace AM
{
    /// <summary>
    /// Shared random source of the game, separate from UnityEngine.Random. Setting seed restarts it,
    /// so the same seed gives the same sequence.
    /// </summary>
    public static class Rand
    {
        private static int s_seed = Environment.TickCount;
        private static Random s_random = new Random(s_seed);

        /// <summary>
        /// The seed the sequence was last started from.
        /// </summary>
        public static int seed
        {
            get { return s_seed; }
            set
            {
                s_seed = value;
                s_random = new Random(value);
            }
        }

        /// <summary>
        /// A value from 0 to 1 (1 itself only through rounding to float).
        /// </summary>
        public static float uniform
        {
            get { return (float)s_random.NextDouble(); }
        }

        /// <summary>
        /// A value from min to max.
        /// </summary>
        public static float UniformRange(float min, float max)
        {
            return min + (max - min) * uniform;
        }

        /// <summary>
        /// An integer in [min, max); max is exclusive, so UniformRangeInt(0, list.Count) is a valid
        /// index.
        /// </summary>
        public static int UniformRangeInt(int min, int max)
        {
            return s_random.Next(min, max);
        }

        /// <summary>
        /// Shuffles the list in place (Fisher-Yates).
        /// </summary>
        public static void Shuffle<T>(IList<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = UniformRangeInt(0, i + 1);
                T item = list[i];
                list[i] = list[j];
                list[j] = item;
            }
        }
    }
}
