/*
 * Turns a boxed float ratio into percent text; any other type gives null.
 */
using AM.LocaleSystem;

public class PercentFormatter : LocaleFormatter
{
    public string floatFormat = "###";

    public override string GetText(object value)
    {
        if (value is float)
        {
            return FormatPercent((float) value);
        }

        return null;
    }

    protected string FormatPercent(float value)
    {
        value *= 100f;

        // With "###", 0.256 gives "26%", and zero gives just "%".
        return value.ToString(floatFormat) + "%";
    }
}
