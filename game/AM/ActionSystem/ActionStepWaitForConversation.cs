/*
 * Step that waits for a specific dialog conversation event: its start, its end, or the start of a
 * chosen step within it. OnInitialize subscribes the EventsManager event that matches the
 * configured mode, the handlers set a flag when the conversation (and step) match, OnRun polls
 * that flag each frame, and OnFinalize unsubscribes the same event.
 */
using System.Collections;
using AM.ActionSystem;
using Sirenix.OdinInspector;
using UnityEngine;

namespace AM.ActionSystem
{
	public class ActionStepWaitForConversation : ActionStep
	{
		[BoxGroup( STEP_GROUP_NAME )]
		[SerializeField]
		private ActionTriggerConversationMode m_mode;
		[BoxGroup( STEP_GROUP_NAME )]
		[SerializeField]
		private DialogWindowConversation m_targetConversation;
		/// <summary>
		/// Shown in the inspector and compared only in OnStepStart mode.
		/// </summary>
		[BoxGroup( STEP_GROUP_NAME )]
		[SerializeField]
		[ShowIf( "NA_IsOnStepStart" )]
		private ConversationStep m_targetStep;

		/// <summary>
		/// Set by a handler when the awaited event fires; since subscription happens in
		/// OnInitialize, an event that fires before OnRun starts still counts.
		/// </summary>
		private bool m_eventHappened;
		
		private bool NA_IsOnStepStart()
		{
			return m_mode == ActionTriggerConversationMode.OnStepStart;
		}

		protected override IEnumerator OnInitialize()
		{
			if ( m_mode == ActionTriggerConversationMode.OnStart )
			{
				EventsManager.Instance.DialogStart += OnDialogStartEnd;
			}
			else if ( m_mode == ActionTriggerConversationMode.OnStepStart )
			{
				EventsManager.Instance.DialogStepStart += OnDialogStepStart;
			}
			else if ( m_mode == ActionTriggerConversationMode.OnEnd )
			{
				EventsManager.Instance.DialogEnd += OnDialogStartEnd;
			}
			yield return null;			
		}
		protected sealed override IEnumerator OnRun ()
		{
			while ( !m_eventHappened )
			{
				yield return null;
			}
		}

		protected override IEnumerator OnFinalize()
		{
			if ( m_mode == ActionTriggerConversationMode.OnStart )
			{
				EventsManager.Instance.DialogStart -= OnDialogStartEnd;
			}
			else if ( m_mode == ActionTriggerConversationMode.OnStepStart )
			{
				EventsManager.Instance.DialogStepStart -= OnDialogStepStart;
			}
			else if ( m_mode == ActionTriggerConversationMode.OnEnd )
			{
				EventsManager.Instance.DialogEnd -= OnDialogStartEnd;
			}
			yield return null;
		}

		/// <summary>
		/// Serves both start and end events; which one depends on the mode used at subscription.
		/// </summary>
		private void OnDialogStartEnd( DialogWindowConversation conversation )
		{
			if ( conversation == m_targetConversation )
			{
				m_eventHappened =  true;
			}
		}

		private void OnDialogStepStart( DialogWindowConversation conversation, ConversationStep step )
		{
			// Both the conversation and the step must match by reference.
			if ( conversation == m_targetConversation && m_targetStep == step )
			{
				m_eventHappened = true;
			}
		}
	}
}
