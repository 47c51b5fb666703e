/*
 * Scales a TimeSpan by a factor and truncates fractional ticks: 10 ticks times 0.25 gives 2.
 */
#region

using System;

#endregion

namespace AM.Extensions
{
    public static class TimeSpanExtensions
    {
        public static TimeSpan Multiply(this TimeSpan self, double factor)
        {
            return TimeSpan.FromTicks((Int64) (self.Ticks * factor));
        }
    }
}
