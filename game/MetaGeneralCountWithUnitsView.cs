/*
 * Shows a product content's Value with a minutes or hours suffix chosen by its content type, and
 * otherwise falls back to the plain count label. Suffixes are looked up per content type in a
 * serialized list, and only the Unlimited type gets unit handling. Whether the label is shown
 * follows the same Count check as the base view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AM.LocaleSystem;
using MetaModel;
using UnityEngine;
using Utils;
using Helpers = Utils.Helpers;

public class MetaGeneralCountWithUnitsView : MetaGeneralCountView
{
    [SerializeField] private List<ValueObjectUnits> m_units = new List<ValueObjectUnits>();

    [Serializable]
    private struct ValueObjectUnits
    {
        public MetaProductContent.ProductContentType ProductType;

        [Header("Minutes")] public LocaleString MinutesSuffix;

        [Header("Hours")] public LocaleString HoursSuffix;
    }

    public override bool AcceptsObject(AM.MetaSystem.MetaObject value)
    {
        return value is MetaProductContent;
    }

    public MetaProductContent GetObject()
    {
        return base.GetObject() as MetaProductContent;
    }

    protected override void RefreshLabel()
    {
        var obj = GetObject();
        // Without a product content, the label is neither shown nor hidden.
        if (obj == null) return;
        // This local hides the inherited Suffix property and stays empty unless the Unlimited
        // branch fills it.
        string Suffix = string.Empty;

        var value = obj.Value;

        // When no entry matches, FirstOrDefault on this struct list returns a default entry whose
        // ProductType is the enum's default value.
        ValueObjectUnits specifiedUnit = m_units.FirstOrDefault(u => u.ProductType == obj.ContentType);
        if (specifiedUnit.ProductType == MetaProductContent.ProductContentType.Unlimited)
        {
            // Whole hours are shown in hours: 120 becomes 2 with the hours suffix, while 90 stays
            // 90 with the minutes suffix.
            if (value % 60 == 0)
            {
                value /= 60;
                Suffix = (string)specifiedUnit.HoursSuffix;
            }
            else
            {
                Suffix = (string)specifiedUnit.MinutesSuffix;
            }
        }

        var shouldBeShown = HasProperty(DisplayedProperty) && Validated;
        Helpers.SetActiveGameObject(m_label, shouldBeShown);
        if (shouldBeShown)
        {
            // An empty suffix, either from no Unlimited match or from an empty locale string,
            // falls back to the base count label with its own prefix and suffix.
            if (string.IsNullOrEmpty(Suffix))
            {
                base.RefreshLabel();
            }
            else
            {
                Helpers.SetText(m_label, $"{value}{Suffix}");
            }
        }
    }
}
