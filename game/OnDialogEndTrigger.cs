/*
 * Trigger that runs its action when the event hub reports the end of the configured conversation.
 * It subscribes in Start and unsubscribes on destroy while the hub is still initialized.
 */
using UnityEngine;

public class OnDialogEndTrigger : WorldTrigger
{
    [SerializeField] private DialogWindowConversation m_targetConversation;
    
    protected void Start()
    {
        EventsManager.Instance.DialogEnd += OnDialogEnd;
    }

    private void OnDestroy()
    {
        if (EventsManager.Initialized)
        {
            EventsManager.Instance.DialogEnd -= OnDialogEnd;
        }
    }

    private void OnDialogEnd(DialogWindowConversation conversation)
    {
        // The conversation is compared by reference, so the end of any other conversation is
        // ignored.
        if (conversation == m_targetConversation)
        {
            InvokeAction();
        }
    }
}
