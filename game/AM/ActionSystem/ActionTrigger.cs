/*
 * Component whose InvokeAction runs its serialized UnityEvent and then asks ActionManager to call
 * each listed action sequence, in list order.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;

namespace AM.ActionSystem
{
	public class ActionTrigger : MonoBehaviour
	{
		[BoxGroup( "General" )]
		[SerializeField]
		private List<ActionSequence> m_actionsToInvoke;
		[SerializeField]
		private UnityEvent m_unityActionsToInvoke;
		
		public void InvokeAction()
		{
			// The UnityEvent fires before any sequence is handed to the manager.
			m_unityActionsToInvoke.Invoke();
			foreach ( var action in m_actionsToInvoke )
			{
				ActionManager.Instance.CallAction( action );
			}
		}
	}
}
