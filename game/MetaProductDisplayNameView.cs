/*
 * Writes the product's DisplayName into a TextMeshPro label through Helpers.SetText each time the
 * product changes.
 */
using UnityEngine;
using AM.MetaSystem;

using Utils;

using MetaModel;

public class MetaProductDisplayNameView : MetaView<MetaProduct>
{
    [SerializeField] TMPro.TextMeshProUGUI m_label;

    protected override void OnObjectChanged()
    {
        var product = GetObject();
        if(product == null)
            return;

        Helpers.SetText(m_label, product.DisplayName);
    }
}
