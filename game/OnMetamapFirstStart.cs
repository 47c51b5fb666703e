/*
 * Trigger that runs its action each time the event hub fires first-metamap-start. It subscribes in
 * Start and unsubscribes on destroy while the hub still exists.
 */
using AM;

public class OnMetamapFirstStart : WorldTrigger
{
    protected void Start()
    {
        EventsManager.Instance.FirstMetamapStart += OnFirstMetamapStart;
    }

    protected void OnDestroy()
    {
        if (EventsManager.Initialized)
        {
            EventsManager.Instance.FirstMetamapStart -= OnFirstMetamapStart;
        }
    }

    private void OnFirstMetamapStart()
    {
        InvokeAction();
    }
}
