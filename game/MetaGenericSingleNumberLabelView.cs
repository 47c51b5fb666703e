/*
 * Formats the displayed number either with ToString or with BigNumberFormatter, chosen by
 * m_bigNumberFormatting.
 */
using MetaModel;
using AM.MetaSystem;
using UnityEngine;
using UnityEngine.UI;
using AM.LocaleSystem;
using TMPro;

public abstract class MetaGenericSingleNumberLabelView<T> : MetaGenericSingleLabelView<T>
{
    [SerializeField] private bool m_bigNumberFormatting;

    protected override string PropertyValue
    {
        get
        {
            var p = GetProperty(DisplayedProperty);

            return FormatValue(p);
        }
    }

    /// <summary>
    /// The animated count view calls this directly with the intermediate tween values.
    /// </summary>
    protected virtual string FormatValue(T value)
    {
        return !m_bigNumberFormatting ? value.ToString() : BigNumberFormatter.Format(value);
    }
}
