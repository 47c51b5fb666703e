/*
 * Shows the currency text and leaves the label untouched while that text is null or empty.
 */
using AM.MetaSystem;
using MetaModel;

public class MetaGeneralCurrencyView : MetaGenericSingleLabelView<string>
{
    protected override MetaProperty<string> DisplayedProperty => MetaProperties.CurrencyText;

    protected override bool Validated =>
        !string.IsNullOrEmpty(GetProperty(DisplayedProperty));
}
