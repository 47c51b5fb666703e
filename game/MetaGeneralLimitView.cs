/*
 * Shows the object's Limit as a number and writes nothing while the limit is missing or null.
 */
using AM.MetaSystem;
using MetaModel;
using TMPro;
using UnityEngine;
using Utils;
using Helpers = Utils.Helpers;

public class MetaGeneralLimitView : MetaGenericSingleNumberLabelView<int?>
{
    protected override MetaProperty<int?> DisplayedProperty => MetaProperties.Limit;

    protected override bool Validated => HasProperty(MetaProperties.Limit) && GetProperty(MetaProperties.Limit) != null;
}
