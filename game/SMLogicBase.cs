using UnityEngine;
using UnityEngine.AI;

//  ==============   SMLogicBase    ==============
// - general logic encapsulated object per unit, stored on the same object as StateMachine
// - every logic object which needs actions performer etc. inherits from it

public class SMLogicBase : MonoBehaviour, ISMStateFinishedListener
{
	protected StateMachine m_stateMachine;
	protected NavMeshAgent m_navMeshAgent;
	protected ISMAnimationLogicBase m_animationLogic;

	protected virtual void Awake()
	{
		m_stateMachine = GetComponent<StateMachine>();
		m_navMeshAgent = GetComponent<NavMeshAgent>();
		// Looks only on this GameObject, unlike StateMachine and SMActionsPerformer, which also
		// search descendants; may be null.
		m_animationLogic = GetComponent<ISMAnimationLogicBase>();
	}

	public virtual void OnSMStateFinished() {}
}
