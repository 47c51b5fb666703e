/*
 * Shows LevelsWonInSeries as a single label; an int's text is never empty, so Validated always
 * passes.
 */
using AM.MetaSystem;
using MetaModel;

public class MetaVariantLevelUnlockView : MetaGenericSingleLabelView<int>
{
    protected override MetaProperty<int> DisplayedProperty => MetaProperties.LevelsWonInSeries;
    
    protected override bool Validated => !string.IsNullOrEmpty(GetProperty<int>(DisplayedProperty).ToString());
}
