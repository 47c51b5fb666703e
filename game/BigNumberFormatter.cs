/*
 * Formats a value as a number grouped into thousands with spaces and no decimal places, both as a
 * locale formatter and as a static helper.
 */
using AM.LocaleSystem;
using System.Globalization;

public class BigNumberFormatter : LocaleFormatter
{
    private static readonly NumberFormatInfo m_digitGroupingFormatter = new NumberFormatInfo
    {
        NumberGroupSeparator = " ",
        NumberDecimalDigits = 0,
    };

    public override string GetText(object value)
    {
        return Format(value);
    }

    public static string Format(object value)
    {
        // With zero decimal digits the N format rounds, so 1234567.8 becomes "1 234 568".
        return string.Format(m_digitGroupingFormatter, "{0:N}", value);
    }
}
