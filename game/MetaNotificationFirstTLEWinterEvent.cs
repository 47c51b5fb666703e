/// <summary>
/// Winter-event notification variant whose hour window, day count and inactivity threshold differ.
/// </summary>
public class MetaNotificationFirstTLEWinterEvent : MetaNotificationTLEWinterEvent
{
    public override string GetID() { return "NOTIFICATION_FIRST_TLE_WINTER_EVENT"; }

    protected override int FromHour => 10;
    protected override int ToHour => 14;
    protected override int AfterDays => 3;
    protected override int InactiveInMinutes => 10;
}
