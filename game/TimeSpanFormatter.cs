/*
 * Formats a TimeSpan as days, hours, minutes and seconds with localized unit symbols. Output
 * starts at the largest nonzero unit, or earlier to meet m_minParts, and holds at most m_maxParts
 * units. Awake resolves the symbols and resolves them again on every locale change.
 */
using System;
using System.Text;
using AM;
using AM.LocaleSystem;
using Sirenix.OdinInspector;
using UnityEngine;

public class TimeSpanFormatter : LocaleFormatter
{
    [SerializeField]
    private int m_minParts = 0;

    [SerializeField]
    private int m_maxParts = 2;

    [SerializeField]
    private bool m_middleZero = true;

    [SerializeField]
    private bool m_leadingZero = false;

    [SerializeField]
    private bool m_skipZeroValues = true;

    [SerializeField]
    private LocaleString m_daySymbol;

    [SerializeField]
    private LocaleString m_hourSymbol;

    [SerializeField]
    private LocaleString m_minuteSymbol;

    [SerializeField]
    private LocaleString m_secondSymbol;
    
    public string TimeSeparator = ":";
    public string DateSeparator = " ";

    /// <summary>
    /// Indices 0 to 3 hold the symbols for days, hours, minutes and seconds, matching timeValues.
    /// </summary>
    private readonly string[] m_symbols = new string[4];

    private const string c_leadingZeroFormat = "d2";
    private const string c_defaultFormat = "d";

    private const int c_allParts = 4;
    
    private void Awake()
    {
        ResolveSymbols();
        
        Singleton<LocaleSystem>.EarlyInstance.LocaleChanged += ResolveSymbols;
    }

    private void ResolveSymbols()
    {
        m_symbols[0] = m_daySymbol.Resolve();
        m_symbols[1] = m_hourSymbol.Resolve();
        m_symbols[2] = m_minuteSymbol.Resolve();
        m_symbols[3] = m_secondSymbol.Resolve();
    }

    public override string GetText(object value)
    {
        if (value is TimeSpan)
        {
            return FormatTimeSpan((TimeSpan) value);
        }

        return null;
    }

    protected string FormatTimeSpan(TimeSpan ts)
    {
        int[] timeValues = new[]
        {
            ts.Days,
            ts.Hours,
            ts.Minutes,
            ts.Seconds,
        };

        // An all-zero span starts at seconds, giving for example "0" plus the second symbol.
        int startIndex = Array.FindIndex(timeValues, v=> v > 0);
        if (startIndex < 0)
        {
            startIndex = 3;
        }

        int index = startIndex;
        
        // Moves the start earlier so at least m_minParts units follow; for example, 30 seconds
        // with m_minParts 2 starts at minutes and prints minutes 0.
        if (startIndex + m_minParts > c_allParts)
        {
            index = c_allParts - m_minParts;
        }

        var sb = new StringBuilder();
        // The first part uses m_leadingZero and later parts use m_middleZero.
        sb.Append(timeValues[index].ToString(m_leadingZero ? c_leadingZeroFormat : c_defaultFormat));
        sb.Append(m_symbols[index]);
        
        // The first part counts toward m_maxParts, and skipped zeros still use up slots; for
        // example, 1d 0h 5m with m_maxParts 2 gives just the days.
        for (int i = index + 1; i < timeValues.Length && i < index + m_maxParts; i++)
        {
            if (m_skipZeroValues && timeValues[i] <= 0)
            {
                continue;
            }

            // Hours follow days with DateSeparator; minutes and seconds use TimeSeparator.
            if (i > 1)
            {
                sb.Append(TimeSeparator);
            }
            else
            {
                sb.Append(DateSeparator);
            }

            sb.Append(timeValues[i].ToString(m_middleZero ? c_leadingZeroFormat : c_defaultFormat));
            
            sb.Append(m_symbols[i]);
        }

        return sb.ToString();
    }
}
