/*
 * Step that waits a configured number of seconds using Unity's WaitForSeconds, which runs on
 * scaled game time.
 */
using System.Collections;
using System.Collections.Generic;
using AM.ActionSystem;
using Sirenix.OdinInspector;
using UnityEngine;

namespace AM.ActionSystem
{
	public class ActionStepWaitForSeconds : ActionStep 
	{
		[BoxGroup( STEP_GROUP_NAME )]
		[SerializeField]
		private float m_delay = 1.0f;

		protected override IEnumerator OnRun ()
		{
			// A zero or negative delay finishes without waiting a frame.
			if ( m_delay > 0.0f ) 
			{
				yield return new WaitForSeconds( m_delay );			
			}
		}
	}
}
