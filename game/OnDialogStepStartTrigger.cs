/*
 * Trigger that runs its action when a given step of a given conversation starts; both the
 * conversation and the step must match by reference. Reset wires a default setup in the editor.
 */
using UnityEngine;

public class OnDialogStepStartTrigger : WorldTrigger
{
    [SerializeField] private DialogWindowConversation m_targetConversation;
    [SerializeField] private ConversationStep m_targetStep;
    protected void Start()
    {
        EventsManager.Instance.DialogStepStart += OnDialogStepStart;
    }

    private void OnDestroy()
    {
        if (EventsManager.Initialized)
        {
            EventsManager.Instance.DialogStepStart -= OnDialogStepStart;
        }
    }

    private void OnDialogStepStart(DialogWindowConversation conversation, ConversationStep step)
    {
        // Both conditions are required: the same step in another conversation, or another step in
        // this conversation, is ignored.
        if (conversation == m_targetConversation && m_targetStep == step)
        {
            InvokeAction();
        }
    }

    // ReSharper disable once UnusedMember.Local
    private void Reset()
    {
        // Unity calls Reset when the component is added or reset in the editor. It creates a child
        // that holds an action sequence and uses it as the action, takes the conversation from
        // this object or a parent, and takes the step from this object.
        var goToSetup = new GameObject("DialogStepActions", typeof(WorldActionsSequence));
        goToSetup.transform.SetParent(gameObject.transform);
        
        m_actionToPerform = goToSetup.GetComponent<WorldActionBase>();
        m_targetConversation = GetComponentInParent<DialogWindowConversation>();
        m_targetStep = GetComponent<ConversationStep>();
    }
}
