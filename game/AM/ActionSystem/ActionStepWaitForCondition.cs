/*
 * Step that waits, checking once per frame, until a list of conditions combined by AND or OR,
 * optionally negated by m_not, evaluates true.
 */
using System.Collections;
using System.Collections.Generic;
using AM.ActionSystem;
using Sirenix.OdinInspector;
using UnityEngine;

namespace AM.ActionSystem
{
	public class ActionStepWaitForCondition : ActionStep
	{
		[BoxGroup( STEP_GROUP_NAME )]
		[SerializeField]
		private bool m_not;
		[BoxGroup( STEP_GROUP_NAME )]
		[SerializeField]
		private ActionConditionOperationType m_operationType;
		[BoxGroup( STEP_GROUP_NAME )]
		[SerializeField]
		private List<ActionCondition> m_conditions = new List<ActionCondition>();

		protected override IEnumerator OnRun()
		{
			while ( !GetConditionResult() )
			{
				yield return null;
			}
		}

		private bool GetConditionResult()
		{
			if ( m_not )
			{
				return !IsTrue();
			}
			else
			{
				return IsTrue();
			}
		}

		private bool IsTrue()
		{
			// AND stops at the first failing condition; an empty list yields true.
			if ( m_operationType == ActionConditionOperationType.AND )
			{
				foreach ( var condition in m_conditions )
				{
					if ( !condition.GetConditionResult() )
					{
						return false;
					}
				}
				return true;
			}
			else if ( m_operationType == ActionConditionOperationType.OR )
			{
				// OR stops at the first passing condition; an empty list yields false, so with
				// m_not set an empty OR list finishes at once.
				foreach ( var condition in m_conditions )
				{
					if ( condition.GetConditionResult() )
					{
						return true;
					}
				}
				return false;
			}
			// Any other operation type counts as true, so the step ends immediately unless m_not
			// is set.
			return true;
		}
	}
}
