/*
 * Keeps one local notification pending for the moment the first producer object next finishes
 * production. Initialize runs the base setup only once a producer is found, and listens to
 * production-mode changes. Each change reschedules when CanSchedule holds (next time known,
 * conditions met, mode Producing) and otherwise cancels the pending one. Schedule replaces any
 * earlier notification and sets the delay to the gap between the meta clock's UTC now and the next
 * production time.
 */
using System.Linq;
using AM;
using AM.MetaSystem;

public class MetaNotificationProducer : MetaLocalNotification
{
    private MetaProducer m_producer;

    public override string GetID() => "NOTIFICATION_PRODUCER";

    public override void Initialize()
    {
        // Without an initialized meta manager, no listener is attached and base initialization is
        // skipped.
        if (!Singleton<MetaManager>.Initialized)
        {
            return;
        }
        m_producer = Meta.Instance.FindObjects<MetaProducer>().FirstOrDefault();
        if (m_producer == null)
        {
            return;
        }
        MetaDispatcher.AddObjectPropertyListener(m_producer, MetaProperties.ProductionMode, OnModeChanged);
        base.Initialize();
    }

    private void OnModeChanged()
    {
        if (CanSchedule())
        {
            Schedule();
        }
        else
        {
            if (!string.IsNullOrEmpty(LastScheduledID))
            {
                Singleton<NotificationManager>.Instance.CancelLocalNotification(LastScheduledID);
            }
            LastScheduledID = null;
        }
    }

    public override bool CanSchedule() => base.CanSchedule() && m_producer != null && m_producer.NextProductionTime.HasValue && m_producer.ConditionsSatisfied && m_producer.ProductionMode == ProductionModeType.Producing;

    protected override bool Schedule(bool forced = false)
    {
        if (!base.Schedule(forced))
        {
            return false;
        }

        if (!string.IsNullOrEmpty(LastScheduledID))
        {
            Singleton<NotificationManager>.Instance.CancelLocalNotification(LastScheduledID);
        }
        LastScheduledID = null;

        var currentTime = Singleton<MetaTimeManager>.Instance.utcNow;
        var notifyTime = m_producer.NextProductionTime;
        if (!notifyTime.HasValue)
        {
            return false;
        }
        var renewTime = notifyTime.Value;
        // The delay is not clamped, so a production time already in the past yields a negative
        // TimeSpan.
        var delay = renewTime - currentTime;

        Development.Log(string.Format("Rescheduling producer notification. Time now: {0} Renew time: {1} Delay: {2}", currentTime, renewTime, delay));

        LastScheduledID = Singleton<NotificationManager>.Instance.ScheduleLocalNotification(delay, Title, Content, Icon);
        LastScheduledTime = currentTime;

        return !string.IsNullOrEmpty(LastScheduledID);
    }
}
