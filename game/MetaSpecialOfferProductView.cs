/*
 * Shows a product content's value as text, using the prefix, suffix and multiplier of the first
 * unit whose value object type matches the content's value object type.
 */
using System.Collections.Generic;
using AM.MetaSystem;
using MetaModel;
using TMPro;
using UnityEngine;

public class MetaSpecialOfferProductView : MetaView<MetaProductContent>
{
    [SerializeField] private TextMeshProUGUI m_productValueText;
    [SerializeField] private List<SpecialOfferValueObjectUnit> m_units= new List<SpecialOfferValueObjectUnit>();

    protected override void OnObjectChanged()
    {
        base.OnObjectChanged();

        var content = GetObject();
        if (content == null)
        {
            return;
        }

        string prefix = "";
        string sufix = "";
        float multiplier = 1.0f;

        foreach (var unit in m_units)
        {
            if (content.ValueObject != null && AM.Reflection.GetType(unit.ValueObjectType) == content.ValueObject.GetType())
            {
                prefix = unit.UnitTypePrefix.text;
                sufix = unit.UnitTypeSufix.text;
                multiplier = unit.ValueMultiplier;
                break;
            }
        }

        // The product is truncated to an int. For example, a value of 5 with multiplier 1.5 shows
        // prefix, 7, suffix. Without a matching unit, the value is shown unchanged.
        Utils.Helpers.SetText(m_productValueText, prefix + (int)((float)content.Value * multiplier) + sufix);
    }
}
