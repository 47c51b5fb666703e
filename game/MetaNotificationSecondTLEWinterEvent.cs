/// <summary>
/// Winter-event notification fired between 16:00 and 22:00, at least ten days after activation, ten
/// minutes after scheduling.
/// </summary>
public class MetaNotificationSecondTLEWinterEvent : MetaNotificationTLEWinterEvent
{
    public override string GetID() => "NOTIFICATION_SECOND_TLE_WINTER";

    protected override int FromHour => 16;
    protected override int ToHour => 22;
    protected override int AfterDays => 10;
    protected override int InactiveInMinutes => 10;
}
