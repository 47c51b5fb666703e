using UnityEngine;

//    ================     SMState      ================
//  - SMState can start SMActions and listen to them
//  - It holds reference to StateMachine - thanks to which it could change the state

public class SMState : ISMActionPerformerListener
{
	public virtual string StateName { get { return GetType().ToString(); } }

	/// <summary>
	/// Seconds between OnStateUpdate calls; the first comes 0.2 s after start.
	/// </summary>
	protected float m_updateInterval = 0.2f;
	protected float m_timeTillNextUpdate = 0.2f;

	protected StateMachine m_stateMachine;
	protected SMActionsPerformer ActionsPerformer { get { return m_stateMachine.ActionsPerformer; } }

	private bool m_finished;

	//Methods that have to be overriden
	protected virtual void OnStateInitialize(object context) {}
	public virtual void OnStateBeforeFinalize() {}
	protected virtual void OnStateFinalize() {}
	protected virtual void OnStateUpdate() {}

	//Internal INIT
	internal void StartStateGeneric(StateMachine stateMachine, object context = null)
	{
		m_stateMachine = stateMachine;
		InitializeState();
		OnStateInitialize(context);
	}

	internal bool ShouldUpdate()
	{
		// Fires when the timer drops below zero. It then resets to the full interval, dropping the
		// overshoot; at 60 fps that is about every 13th frame.
		m_timeTillNextUpdate -= Time.deltaTime;
		if (m_timeTillNextUpdate < 0.0f)
		{
			m_timeTillNextUpdate = m_updateInterval;
			return true;
		}
		return false;
	}

	private void InitializeState()
	{
		m_finished = false;
		// Replaces the performer's listener, so only the newest state receives chain reports.
		m_stateMachine.ActionsPerformer.SetListener(this);
	}

	internal void FinalizeState()
	{
		OnStateFinalize();

		m_finished = true;
	}

	internal virtual void UpdateState()
	{
		OnStateUpdate();
	}

	//Events
	void ISMActionPerformerListener.OnSMActionChainFinished(bool success)
	{
		// A finalized state ignores reports; a running one is not marked finished here, so it can
		// report again.
		if (m_finished) { return; }

		OnStateBeforeFinalize();
		m_stateMachine.OnSMStateFinished();
	}
}
