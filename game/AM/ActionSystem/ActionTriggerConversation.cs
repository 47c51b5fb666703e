/*
 * Action trigger that listens to one dialog event of the global events manager, chosen by mode:
 * conversation start, step start, or conversation end. Start subscribes only to that event. The
 * handlers fire the action when the conversation matches the target, and for step start the step
 * must match too. OnDestroy removes the same handler.
 */
using UnityEngine;
using Sirenix.OdinInspector;

namespace AM.ActionSystem
{
    public class ActionTriggerConversation : ActionTrigger
    {
        [SerializeField, BoxGroup("Trigger")]
        ActionTriggerConversationMode m_mode;
        [SerializeField, BoxGroup("Trigger")]
        DialogWindowConversation m_targetConversation;

        [ShowIf("NA_IsOnStepStart")]
        [SerializeField, BoxGroup("Trigger")]
        ConversationStep m_targetStep;

        bool NA_IsOnStepStart() => m_mode == ActionTriggerConversationMode.OnStepStart;

        void Start()
        {
            // OnDestroy repeats this branch on m_mode, so both places must stay in step for the
            // handler to be removed.
            if(m_mode == ActionTriggerConversationMode.OnStart)
               EventsManager.Instance.DialogStart += OnDialogStartEnd;
            else if(m_mode == ActionTriggerConversationMode.OnStepStart)
                EventsManager.Instance.DialogStepStart += OnDialogStepStart;
            else if(m_mode == ActionTriggerConversationMode.OnEnd)
                EventsManager.Instance.DialogEnd += OnDialogStartEnd;
        }

        /// <summary>
        /// Shared by the start and end modes, and only one of them is subscribed for a given
        /// m_mode.
        /// </summary>
        void OnDialogStartEnd(DialogWindowConversation conversation)
        {
            if(conversation == m_targetConversation)
                InvokeAction();
        }

        void OnDialogStepStart(DialogWindowConversation conversation, ConversationStep step)
        {
            if (conversation == m_targetConversation && m_targetStep == step)
                InvokeAction();
        }

        void OnDestroy()
        {
            // If the events manager no longer exists, unsubscription is skipped.
            if (false == EventsManager.Initialized)
                return;

            if(m_mode == ActionTriggerConversationMode.OnStart)
                EventsManager.Instance.DialogStart -= OnDialogStartEnd;
            else if(m_mode == ActionTriggerConversationMode.OnStepStart)
                EventsManager.Instance.DialogStepStart -= OnDialogStepStart;
            else if(m_mode == ActionTriggerConversationMode.OnEnd)
                EventsManager.Instance.DialogEnd -= OnDialogStartEnd;
            
        }
    }
}
