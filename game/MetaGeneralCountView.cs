/*
 * Shows the object's Count in the label, and deactivates the label object when the count is
 * missing or, with m_showMultipleOnly set, not above one.
 */
using System;
using AM.LocaleSystem;
using AM.MetaSystem;
using AM.LazySystem;
using DG.Tweening;
using MetaModel;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UniRx;
using Utils;
using Helpers = Utils.Helpers;


public class MetaGeneralCountView : MetaGenericSingleNumberLabelView<int>
{
    [SerializeField] private bool m_showMultipleOnly;

    protected override MetaProperty<int> DisplayedProperty => MetaProperties.Count;

    /// <summary>
    /// With m_showMultipleOnly off this is always true. With it on, a count of 1 hides the label
    /// and a count of 2 shows it.
    /// </summary>
    protected override bool Validated =>
        !m_showMultipleOnly || HasProperty(MetaProperties.Count) && GetProperty(MetaProperties.Count) > 1;

    protected override void RefreshLabel()
    {
        if (HasProperty(DisplayedProperty) && Validated)
        {
            Helpers.SetActiveGameObject(m_label, true);
            // PropertyValue goes through FormatValue, so big-number formatting applies here too.
            Helpers.SetText(m_label, Prefix + PropertyValue + Suffix);
        }
        else
        {
            // The label is hidden here and shown again once the count is valid.
            Helpers.SetActiveGameObject(m_label, false);
        }
    }
}
