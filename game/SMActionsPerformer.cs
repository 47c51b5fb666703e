/*
 * Runs queued SMAction objects one at a time and tells a listener when the chain ends. Update
 * starts the next action when none is current, otherwise it updates the current one. An action's
 * FinishAction calls back into OnActionFinished. On success that advances the chain; on failure it
 * drops the remaining queue and reports false. Clearing, force-finishing and destruction end the
 * current action and notify pending ones that they were removed.
 */
using System.Collections.Generic;
using System.Linq;
using Unity.Linq;
using UnityEngine;
using UnityEngine.AI;

//    ========     SMActionsPerformer     ========
//  - performs all actions in the queue one after another
//  - if there is no actions in the queue notify when Queue becomes empty
//  - ignore all actions in the queue and stop executing current action - Loop:SMActionsPerformer

public class SMActionsPerformer : MonoBehaviour
{
	public StateMachine StateMachineInstance { get { return m_stateMachine; } } 

	public ISMAnimationLogicBase AnimationLogic { get; private set; }
	public NavMeshAgent NavMeshAgent { get; private set; }

	public SMAction CurrentAction { get { return m_currentAction; } }

	//**************************************************************/
	//Unity events

	private void Awake()
	{
		m_stateMachine = GetComponent(typeof(StateMachine)) as StateMachine;
		// Picks the first MonoBehaviour implementing ISMAnimationLogicBase on this object or any
		// descendant, or null if there is none.
		AnimationLogic = gameObject.DescendantsAndSelf().ToList().Select(t => t.GetComponents<MonoBehaviour>().OfType<ISMAnimationLogicBase>()).Where(t => t.Count() > 0).Select(t => t.FirstOrDefault()).FirstOrDefault();
		NavMeshAgent = GetComponent<NavMeshAgent>();
	}

	private void Update() 
	{
		// An action stays current until it calls FinishAction or is stopped. Until then, no other
		// action starts.
		if (m_currentAction != null)
		{
			m_currentAction.UpdateAction();
		}
		else
		{
			StartNextAction();
		}
	}

	private void OnDestroy() 
	{
		if (m_currentAction != null)
		{
			// FinishAction(true) routes into OnActionFinished, which starts the next queued action
			// or reports the chain finished.
			m_currentAction.FinishAction(true);
		}
	}

	//**************************************************************/
	//Public

	public T CreateAction<T>(object context = null) where T : SMAction, new()
	{
		T newAction = new T();
		newAction.InitializeActionGeneric(this, context);

		return newAction;
	}

	public void AddAction<T>(object context = null) where T : SMAction, new()
	{
		AddAction(CreateAction<T>(context));
	}

	public void AddAction(SMAction action)
	{
		m_actionsQueue.Add(action);
		// Arms a single success report to the listener for when the queue next drains.
		m_reportActionsFinished = true;
	}

	public void AddActionClearAllOther<T>(object context = null) where T : SMAction, new()
	{
		AddActionClearAllOther(CreateAction<T>(context));
	}

	public void ClearActions()
	{
		// This finalizes the current action with false, but unlike ForceFinish it does not notify
		// the listener or reset the report flag.
		StopCurrentActionNOW();

		for (int i = 0; i < m_actionsQueue.Count; i++)
		{
			m_actionsQueue[i].RemovedFromQueueBeforeStart();
		}

		m_actionsQueue.Clear();
	}

	public void AddActionClearAllOther(SMAction action)
	{
		ClearActions();

		m_actionsQueue.Add(action);
		m_reportActionsFinished = true;
	}

	//**************************************************************/
	//Internal

	internal void SetListener(ISMActionPerformerListener listner)
	{
		m_listener = listner;
	}

	//**************************************************************/
	//Private

	private void StopCurrentActionNOW()
	{
		if (m_currentAction == null)
		{
			return;
		}

		m_currentAction.StopActionNOW();
		m_currentAction = null;
	}

	private void StartNextAction()
	{
		if (m_actionsQueue.Count == 0)
		{
			// The flag is cleared before the listener is called, so later empty frames stay silent
			// until more actions are added.
			if (m_reportActionsFinished)
			{
				m_reportActionsFinished = false;
				if (m_listener != null)
				{
					m_listener.OnSMActionChainFinished(true);	
				}
			}
			return;
		}

		m_currentAction = m_actionsQueue[0];
		m_actionsQueue.RemoveAt(0);
		// StartAction can call FinishAction right away, which re-enters OnActionFinished and
		// starts the following action within this same call.
		m_currentAction.StartAction();
	}

	internal void ForceFinish()
	{
		StopCurrentActionNOW();

		for (int i = 0; i < m_actionsQueue.Count; i++)
		{
			m_actionsQueue[i].RemovedFromQueueBeforeStart();
		}

		m_actionsQueue.Clear();
		m_reportActionsFinished = false;

		if (m_listener != null)
		{
			m_listener.OnSMActionChainFinished(false);	
		}
	}

	internal void OnActionFinished(bool success)
	{
		m_currentAction = null;
		
		// A failed action cancels the rest of the chain. Pending actions get
		// RemovedFromQueueBeforeStart, and the listener receives false.
		if (!success)
		{
			for (int i = 0; i < m_actionsQueue.Count; i++)
			{
				m_actionsQueue[i].RemovedFromQueueBeforeStart();
			}

			m_actionsQueue.Clear();
			m_reportActionsFinished = false;

			if (m_listener != null)
			{
				m_listener.OnSMActionChainFinished(false);	
			}
		}
		else
		{
			StartNextAction();
		}
	}

	//**************************************************************/
	//Fields

	private StateMachine m_stateMachine;

	private ISMActionPerformerListener m_listener;

	private List<SMAction> m_actionsQueue = new List<SMAction>(4);
	private SMAction m_currentAction;

	private bool m_reportActionsFinished;
}
