/*
 * Step that waits for a match-3 event system event, polling each frame until the event system is
 * initialized before it runs.
 */
using System;
using System.Collections;
using AM.ActionSystem;
using Sirenix.OdinInspector;
using UniRx;
using UnityEngine;

namespace AM.ActionSystem
{
	public class ActionStepWaitForM3Event : ActionStep
	{
		private enum EventType
		{
			None,
			LevelTaskWindowClosed
		}

		[BoxGroup( STEP_GROUP_NAME )]
		[SerializeField]
		private EventType m_event;

		protected override IEnumerator OnInitialize()
		{
			while ( !M3_EventSystem.Initialized )
			{
				yield return null;
			}
		}
		
		protected override IEnumerator OnRun()
		{
			switch ( m_event )
			{
				// None finishes at once.
				case EventType.None:
					yield break;

				case EventType.LevelTaskWindowClosed:
				{
					bool wait = true;
					// Take(1) ends the subscription after the first emission and AddTo ties it to
					// this component's lifetime; a local flag carries the callback's result to the
					// polling loop.
					M3_EventSystem.Instance.OnLevelTaskWindowClosed()
						.Take( 1 )
						.Subscribe( _ =>
						{
							wait = false;
						} )
						.AddTo( this );

					while ( wait )
					{
						yield return null;
					}
					break;
				}

				default:
					// Any value outside the enum throws.
					throw new ArgumentOutOfRangeException();
			}
		}
	}
}
