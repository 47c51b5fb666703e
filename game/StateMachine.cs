/*
 * Holds a unit's active SMState and ticks it on the state's own interval, using the sibling
 * SMActionsPerformer, the SMLogicBase and the first animation logic found in the hierarchy.
 * Starting a state creates it and initializes it with this machine, then finalizes the previous
 * state and makes the new one active. When a state reports its action chain finished,
 * OnSMStateFinished passes that to the logic component and then to the optional listener.
 */
using System.Linq;
using Unity.Linq;
using UnityEngine;

[RequireComponent(typeof(SMActionsPerformer))]
public class StateMachine : MonoBehaviour, ISMStateFinishedListener
{
	// STATE MACHINE
	//	Think of this like a message block to encapsulate specific logic that only needs to hold states (e.g. IDLE)
	
	public SMActionsPerformer ActionsPerformer { get { return m_actionsPerformer; } }
	public SMLogicBase Logic { get; private set; }
	public ISMAnimationLogicBase AnimationLogic { get; private set; }

	public SMState CurrentState { get { return m_activeState; } }
	public string CurrentStateName 
	{ 
		get
		{
			if (m_activeState == null) { return null; }
			return m_activeState.StateName; 
		}  
	}

	private void Awake()
	{
		m_actionsPerformer = GetComponent<SMActionsPerformer>();
		Logic = GetComponent<SMLogicBase>();
		// Searches this object first, then its descendants. The ?. leaves AnimationLogic null when
		// no component implements ISMAnimationLogicBase.
		AnimationLogic = gameObject.DescendantsAndSelf().Where(t => t.GetComponent<ISMAnimationLogicBase>() != null).FirstOrDefault()?.GetComponent<ISMAnimationLogicBase>();
		if (m_actionsPerformer == null)
		{
			Debug.LogWarningFormat("StateMachine ({0}) needs ActionsPerformer to work properly", name);
		}
		if (Logic == null)
		{
			Debug.LogWarningFormat("StateMachine ({0}) needs SMLogicBase to work properly", name);
		}
		if (AnimationLogic == null)
		{
			Debug.LogWarningFormat("StateMachine ({0}) needs SMAnimationLogic to work properly", name);
		}
	}

	//**************************************************************/
	//Unity events

	private void Update() 
	{
		// ShouldUpdate counts down by frame time, so a state updates about every 0.2 s by default
		// rather than every frame.
		if (m_activeState != null && m_activeState.ShouldUpdate())
		{
			m_activeState.UpdateState();
		}
	}

	//**************************************************************/
	//Actions

	protected void ActivateState(SMState state)
	{
		if (state == m_activeState)
		{
			Debug.LogError("Transition from state to the same state - avoid this");
		}

		if (m_activeState != null)
		{
			m_activeState.FinalizeState();
		}

		m_activeState = state;
	}

	//**************************************************************/
	//StateMachine API
	public SMState StartState(System.Type stateType, object context)
	{
		SMState newState = System.Activator.CreateInstance(stateType) as SMState;

		// Initializing first makes the new state the performer's listener before the old state's
		// OnStateFinalize runs in ActivateState.
		newState.StartStateGeneric(this, context);
		ActivateState(newState);

		return newState;
	}

	public T StartState<T>(object context = null) where T : SMState, new()
	{
		T newState = new T();

		newState.StartStateGeneric(this, context);
		ActivateState(newState);

		return newState;
	}

	public void ForceFinishCurrentState()
	{
		// The performer clears its queue and reports failure to its listener, the active state,
		// which then calls OnSMStateFinished unless it is already finalized.
		m_actionsPerformer.ForceFinish();
	}

	//**************************************************************/
	//ISMStateFinishedListener API
	public void OnSMStateFinished()
	{
		if (Logic != null)
		{
			Logic.OnSMStateFinished();
		}

		if (m_listener != null)
		{
			m_listener.OnSMStateFinished();
		}
	}

	public void SetListener(ISMStateFinishedListener listener)
	{
		m_listener = listener;
	}

	//**************************************************************/
	//Fields

	private SMActionsPerformer m_actionsPerformer;
	private SMState m_activeState;
	private ISMStateFinishedListener m_listener;
}
