/*
 * Turns a remaining time into localized text using one of two templates, one for more than a day
 * and one for anything else. Placeholder tokens in the chosen template are then replaced with time
 * values. Awake loads the templates into static fields, so the static Format returns INVALID until
 * some instance has woken.
 */
using System;
using AM.LocaleSystem;
using DigitalRubyShared;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;

public class DaysTimeSpanFormatter : LocaleFormatter
{
    private const string kInvalid = "INVALID";

    private const string kFormatDaysToken = "{offer.days}";
    private const string kFormatTotalDaysToken = "{offer.totalDays}";
    private const string kFormatHoursToken = "{offer.hours}";
    private const string kFormatTotalHoursToken = "{offer.totalHours}";
    private const string kFormatMinutesToken = "{offer.minutes}";
    private const string kFormatTotalMinutesToken = "{offer.totalMinutes}";
    private const string kFormatSecondsToken = "{offer.seconds}";
    private const string kFormatTotalSecondsToken = "{offer.totalSeconds}";

    private const string m_timeInDaysKey = "META_OFFERS_REMAININGTIMEFORMAT_DAYS";
    private const string m_timeLessThanOneDayKey = "META_OFFERS_REMAININGTIMEFORMAT_LESSTHANONEDAY";

    /// <summary>
    /// The comparison is strictly greater, so exactly 24 hours uses the less-than-one-day template.
    /// </summary>
    private static readonly TimeSpan s_oneDay = TimeSpan.FromDays(1.0);
    private static LocaleString m_timeInDays;
    private static LocaleString m_timeLessThanOneDay;

    private void Awake()
    {
        m_timeInDays = new LocaleString(m_timeInDaysKey);
        m_timeLessThanOneDay = new LocaleString(m_timeLessThanOneDayKey);
    }

    public override string GetText(object value)
    {
        return Format(value);
    }

    public static string Format(TimeSpan? time)
    {
        if (!time.HasValue)
        {
            return kInvalid;
        }

        var remainingTime = time.Value;

        if (remainingTime > s_oneDay)
        {
            // Rounds up to whole days, so 26 hours (1.08 days) becomes 2 days, and the hour,
            // minute and second tokens then print 00.
            remainingTime = TimeSpan.FromDays(Math.Ceiling(remainingTime.TotalDays));
            return m_timeInDays != null ? FormatRemainingTime(remainingTime, m_timeInDays.text) : kInvalid;
        }

        return m_timeLessThanOneDay != null ? FormatRemainingTime(remainingTime, m_timeLessThanOneDay.text) : kInvalid;
    }

    private string Format(object value)
    {
        // Unboxing null gives an empty nullable and so INVALID; a value of any type other than
        // TimeSpan throws InvalidCastException.
        var time = (TimeSpan?)value;

        if (!time.HasValue)
        {
            return kInvalid;
        }

        var remainingTime = time.Value;

        if (remainingTime > s_oneDay)
        {
            remainingTime = TimeSpan.FromDays(Math.Ceiling(remainingTime.TotalDays));
            return m_timeInDays != null ? FormatRemainingTime(remainingTime, m_timeInDays.text) : kInvalid;
        }

        return m_timeLessThanOneDay != null ? FormatRemainingTime(remainingTime, m_timeLessThanOneDay.text) : kInvalid;
    }

    private static string FormatRemainingTime(TimeSpan remainingTime, string format)
    {
        // An empty or whitespace template throws instead of returning INVALID.
        if (string.IsNullOrWhiteSpace(format))
        {
            throw new FormatException();
        }

        // Plain tokens are the span's components, padded to two digits for hours, minutes and
        // seconds; Total tokens are rounded-up totals. For example, 1h30m gives hours "01",
        // minutes "30", totalHours "2" and totalMinutes "90".
        return
            format.Replace(kFormatDaysToken, remainingTime.Days.ToString())
                .Replace(kFormatTotalDaysToken, Math.Ceiling(remainingTime.TotalDays).ToString("F0"))
                .Replace(kFormatHoursToken, remainingTime.Hours.ToString("D2"))
                .Replace(kFormatTotalHoursToken, Math.Ceiling(remainingTime.TotalHours).ToString("F0"))
                .Replace(kFormatMinutesToken, remainingTime.Minutes.ToString("D2"))
                .Replace(kFormatTotalMinutesToken, Math.Ceiling(remainingTime.TotalMinutes).ToString("F0"))
                .Replace(kFormatSecondsToken, remainingTime.Seconds.ToString("D2"))
                .Replace(kFormatTotalSecondsToken, Math.Ceiling(remainingTime.TotalSeconds).ToString("F0"));
    }
}
