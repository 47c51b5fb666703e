/*
 * Unity property attribute that stores a switches-per-row count, one by default, for a custom
 * drawer to read.
 */
using UnityEngine;

namespace AM
{
    public class EnumFlagAttribute : PropertyAttribute
    {
        public int SwitchesInRow;

        public EnumFlagAttribute(int switchesInRow = 1)
        {
            SwitchesInRow = switchesInRow;
        }
    }
}
