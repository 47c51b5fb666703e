/*
 * Counts down to the object's end date, and treats DateTime.MaxValue and the default date as
 * having no end, so the label is not written for them.
 */
using System;
using AM.LocaleSystem;
using AM.MetaSystem;
using UnityEngine.UI;
using UniRx;
using Utils;
using Helpers = Utils.Helpers;

public class MetaGeneralEndTimeView : MetaGeneralNullableTimeView
{
    protected override MetaProperty<DateTime?> DisplayedProperty => MetaProperties.EndDate;

    protected override bool Validated => base.Validated && 
        GetProperty(DisplayedProperty) != DateTime.MaxValue &&
        GetProperty(DisplayedProperty) != default(DateTime);
}
