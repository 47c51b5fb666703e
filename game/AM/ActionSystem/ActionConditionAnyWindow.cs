/*
 * Condition that compares whether any window is on top with the serialized flag; it is false until
 * the window manager has initialized.
 */
using AM.ActionSystem;
using AM.WindowSystem;
using Sirenix.OdinInspector;
using UnityEngine;

namespace AM.ActionSystem
{
	public class ActionConditionAnyWindow : ActionCondition 
	{
		[BoxGroup( CONDITION_GROUP_NAME )]
		[SerializeField]
		private bool m_open;
		protected override bool IsTrue()
		{
			if ( !WindowManager.Initialized )
			{
				return false;
			}
			// With m_open true this holds while a top window exists, and with it false it holds
			// while none does.
			return m_open == ( WindowManager.Instance.GetTopWindow() != null );
		}
	}
}
