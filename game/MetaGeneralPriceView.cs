/*
 * Shows the object's price text and leaves the label untouched while that text is null or empty.
 */
using AM.LazySystem;
using AM.MetaSystem;
using MetaModel;
using UnityEngine;
using Utils;
using Helpers = Utils.Helpers;

public class MetaGeneralPriceView : MetaGenericSingleLabelView<string>
{
    protected override MetaProperty<string> DisplayedProperty => MetaProperties.PriceText;

    protected override bool Validated =>
        !string.IsNullOrEmpty(GetProperty(DisplayedProperty));
}
