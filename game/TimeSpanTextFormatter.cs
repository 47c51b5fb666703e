/*
 * Locale formatter that turns a TimeSpan into text in one of two ways: a custom TimeSpan format
 * string, by default minutes and seconds, or a single unit such as 3d, 5h or 12m. Null and
 * non-TimeSpan values give "0s".
 */
using AM.LocaleSystem;
using UnityEngine;

public class TimeSpanTextFormatter : LocaleFormatter
{
    private const string m_defaultFormatting = @"mm\:ss";
    private const string m_defaultValue = "0s";

    public enum TimeSpanTextFormatterType
    {
        Custom,
        OneValue
    }

    [SerializeField]
    private TimeSpanTextFormatterType m_formatterType = TimeSpanTextFormatterType.Custom;

    [SerializeField]
    private string m_customFormat = m_defaultFormatting;

    public override string GetText(object value)
    {
        if (value == null)
            return m_defaultValue;

        System.TimeSpan ts;
        try
        {
            // Unboxing needs the exact type, so any other boxed value, even a number, falls back
            // to the default text.
            ts = (System.TimeSpan)value;
        }
        catch (System.InvalidCastException)
        {
            return m_defaultValue;
        }

        switch(m_formatterType)
        {
            case TimeSpanTextFormatterType.OneValue:
                return FormatOneValue(ref ts);
            case TimeSpanTextFormatterType.Custom:
                return FormatNative(ref ts);
        }

        return m_defaultValue;
    }

    string FormatOneValue(ref System.TimeSpan ts)
    {
        if (ts.TotalDays >= 1)
        {
            // Days, hours and minutes are floored and then raised by one, so 1.5 days shows 2d and
            // 90 seconds shows 2m. Seconds are only floored, so 59.9 seconds shows 59s.
            return Mathf.FloorToInt((float)ts.TotalDays + 1).ToString() + "d";
        }

        if (ts.TotalHours >= 1)
        {
            return Mathf.FloorToInt((float)ts.TotalHours + 1).ToString() + "h";
        }

        if (ts.TotalMinutes >= 1)
        {
            return Mathf.FloorToInt((float)ts.TotalMinutes + 1).ToString() + "m";
        }

        if (ts.TotalSeconds >= 1)
        {
            return Mathf.FloorToInt((float)ts.TotalSeconds).ToString() + "s";
        }

        // Spans under one second, negative ones included, give the default text.
        return m_defaultValue;
    }

    string FormatNative(ref System.TimeSpan ts)
    {
        // Literal characters in the format must be escaped with a backslash, as in the default.
        // The default shows only the minutes and seconds components, so 1h 02m 05s prints as
        // 02:05.
        return ts.ToString(m_customFormat);
    }
}
