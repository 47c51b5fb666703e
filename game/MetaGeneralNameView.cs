/*
 * Shows the object's display name and leaves the label untouched while the name is null or empty.
 */
using AM.MetaSystem;
using MetaModel;

public class MetaGeneralNameView : MetaGenericSingleLabelView<string>
{
    protected override MetaProperty<string> DisplayedProperty => MetaProperties.DisplayName;

    protected override bool Validated =>
        !string.IsNullOrEmpty(GetProperty(DisplayedProperty));
}
