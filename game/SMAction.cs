using UnityEngine;

//    ================     SMAction      ================
//  - single step executed by SMActionsPerformer
//  - reports to the performer when it is finished

public class SMAction
{
	protected SMActionsPerformer m_performer;

	//Methods that can be overriden
	protected virtual void OnActionInitialize(object context) {}
	protected virtual void OnActionStart() {}
	protected virtual void OnActionUpdate() {}
	protected virtual void OnActionFinalize(bool success) {}
	protected virtual void OnRemovedFromQueueBeforeStart() {}

	//Internal
	internal void UpdateAction()
	{
		OnActionUpdate();
	}

	internal void StartAction()
	{
		OnActionStart();
	}

	internal void InitializeActionGeneric(SMActionsPerformer performer, object context = null)
	{
		m_performer = performer;
		OnActionInitialize(context);
	}

	internal void StopActionNOW()
	{
		// Finalizes as failed without notifying the performer; the performer clears its own
		// current action.
		OnActionFinalize(false);
	}

	internal void RemovedFromQueueBeforeStart()
	{
		OnRemovedFromQueueBeforeStart();
	}

	//Public
	public void FinishAction(bool success)
	{
		// Finalizes before notifying the performer, which may start the next queued action inside
		// this call; m_performer is set only by InitializeActionGeneric.
		OnActionFinalize(success);
		m_performer.OnActionFinished(success);
	}
}
