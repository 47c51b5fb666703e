/*
 * Step that waits, polling once per frame, until a playable director reaches the configured play
 * state.
 */
using System.Collections;
using System.Collections.Generic;
using AM.ActionSystem;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Playables;

namespace AM.ActionSystem
{
	public class ActionStepWaitForTimelineState : ActionStep 
	{
		[BoxGroup( STEP_GROUP_NAME )]
		[SerializeField]
		private PlayableDirector m_playableDirector;
		[BoxGroup( STEP_GROUP_NAME )]
		[SerializeField]
		private PlayState m_playstate;

		protected override IEnumerator OnRun ()
		{
			// With Hold wrap mode and Paused requested, the step waits for playback time to reach
			// the duration instead of reading the director's state.
			if ( m_playableDirector.extrapolationMode == DirectorWrapMode.Hold && m_playstate == PlayState.Paused )
			{
				while ( m_playableDirector.time < m_playableDirector.duration )
				{
					yield return null;
				}
			}
			else
			{
				while ( m_playableDirector.state != m_playstate )
				{
					yield return null;
				}
			}
		}
	}
}
