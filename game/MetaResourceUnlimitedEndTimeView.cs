/*
 * Counts down to the end time of unlimited energy.
 */
using System;
using AM.MetaSystem;

public class MetaResourceUnlimitedEndTimeView : MetaGeneralNullableTimeView
{
    protected override MetaProperty<DateTime?> DisplayedProperty => MetaProperties.UnlimitedEnergyEndTime;
}
