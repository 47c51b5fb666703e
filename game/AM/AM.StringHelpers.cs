/*
 * Naming and display helpers: field names become camelCase without an "m_" or "s_" prefix, and
 * byte counts become text with a B, KB, MB or GB suffix.
 */
using System;
using System.Text;

namespace AM
{
    public static class StringHelpers
    {
        private const char PrefixSeparator = '_';
        private static readonly char[] PrefixValues = { 'm', 's' };
        public static string NameToCamelCaseWithoutPrefix(string name)
        {
            if (name == null)
                return null;
            int startIdx = 0;
            // A prefix letter counts only when an underscore and more text follow it; "m_Speed"
            // starts at that underscore, which the loop then skips.
            if (name.Length > 2 && name[1] == PrefixSeparator && Array.IndexOf(PrefixValues, name[0]) >= 0)
                startIdx = 1;
            while (name.Length > startIdx && name[startIdx] == PrefixSeparator)
            {
                startIdx++;
            }
            // Names made only of underscores come back unchanged.
            if (name.Length <= startIdx)
                return name;

            if (startIdx > 0)
            {
                name = name.Substring(startIdx);
            }
            // Only the first character is lowered: "m_Speed" gives "speed".
            if (name.Length > 0 && char.IsUpper(name[0]))
            {
                StringBuilder sb = new StringBuilder(name);
                sb[0] = char.ToLower(name[0]);
                name = sb.ToString();
            }
            return name;
        }
        public static string GetBytesReadable(long size)
        {
            long absSize = size < 0 ? -size : size;
            string suffix;
            long divisor;
            if (absSize >= 0x40000000) // Gigabyte
            {
                suffix = "GB";
                // Shifting first leaves a single division by 1024: 3221225472 >> 20 = 3072, giving
                // "3.00 GB".
                divisor = size >> 20;
            }
            else if (absSize >= 0x100000) // Megabyte
            {
                suffix = "MB";
                divisor = size >> 10;
            }
            else if (absSize >= 0x400) // Kilobyte
            {
                suffix = "KB";
                divisor = size;
            }
            else
            {
                // Under 1 KB, whole bytes are printed, e.g. "512 B".
                return size.ToString("0 B");
            }
            float readable = (float)divisor / 1024f;
            return readable.ToString("0.00 ") + suffix;
        }
    }
}
