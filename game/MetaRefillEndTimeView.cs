/*
 * Counts down to the next refill time and is only valid until that time passes.
 */
using System;
using AM.MetaSystem;

public class MetaRefillEndTimeView : MetaGeneralNullableTimeView
{
    protected override MetaProperty<DateTime?> DisplayedProperty => MetaProperties.NextRefillTime;

    protected override bool Validated => !HasPassed;
}
