/*
 * Trigger that runs its action each time the event hub reports a player name change. It subscribes
 * in Start and unsubscribes on destroy while the hub is initialized.
 */
using AM;

public class OnPlayerNameChangedTrigger : WorldTrigger
{
    protected void Start()
    {
        EventsManager.Instance.PlayerNameChanged += OnPlayerNameChanged;
    }

    private void OnDestroy()
    {
        if (EventsManager.Initialized)
        {
            EventsManager.Instance.PlayerNameChanged -= OnPlayerNameChanged;
        }
    }

    private void OnPlayerNameChanged()
    {
        InvokeAction();
    }
}
