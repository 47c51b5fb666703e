/*
 * Trigger that runs its action when the event hub reports that the configured conversation has
 * started. It subscribes in Start and unsubscribes on destroy.
 */
using UnityEngine;

public class OnDialogStartTrigger : WorldTrigger
{
    [SerializeField] private DialogWindowConversation m_targetConversation;
    
    protected void Start()
    {
        EventsManager.Instance.DialogStart += OnDialogStart;
    }

    private void OnDestroy()
    {
        // The hub may already be gone during teardown, and this check avoids touching it then.
        if (EventsManager.Initialized)
        {
            EventsManager.Instance.DialogStart -= OnDialogStart;
        }
    }

    private void OnDialogStart(DialogWindowConversation conversation)
    {
        if (conversation == m_targetConversation)
        {
            InvokeAction();
        }
    }
}
