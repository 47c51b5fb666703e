/*
 * Generic base for views that write one property of the bound object into a TextMeshPro label as
 * prefix, value and suffix. Subclasses pick the property and may narrow Validated or change how
 * the value is turned into text. Every change notification calls RefreshLabel.
 */
using MetaModel;
using AM.MetaSystem;
using UnityEngine;
using UnityEngine.UI;
using AM.LocaleSystem;
using TMPro;
using Utils;

public abstract class MetaGenericSingleLabelView<T> : MetaView
{
    [SerializeField] protected TextMeshProUGUI m_label;

    [SerializeField]
    [Header("Prefix")]
    private LocaleString m_prefix;

    [Space(10)]
    [Header("Suffix")]
    [SerializeField]
    protected LocaleString m_suffix;

    protected abstract MetaProperty<T> DisplayedProperty { get; }

    /// <summary>
    /// Interpolating the value gives its string form, and an empty string for null.
    /// </summary>
    protected virtual string PropertyValue => $"{GetProperty(DisplayedProperty)}";

    protected virtual bool Validated => true;

    protected string Prefix => m_prefix.Resolve(ResolveKey);
    protected string Suffix => m_suffix.Resolve(ResolveKey);
    
    public override bool AcceptsObject(AM.MetaSystem.MetaObject value)
    {
        return true;
    }

    protected override void OnChanged()
    {
        base.OnChanged();

        RefreshLabel();
    }

    protected virtual void RefreshLabel()
    {
        // When the check fails, the label keeps its last text, and subclasses decide whether to
        // hide it.
        if (HasProperty(DisplayedProperty) && Validated)
        {
            Helpers.SetText(m_label, Prefix + PropertyValue + Suffix);
        }
    }
}
