/*
 * Step that waits for a window of a type named in the inspector to become active or closed in the
 * window manager. It waits for the manager to initialize, resolves the type once and re-queries
 * the open window of that type after each frame; it can optionally first wait for such a window to
 * exist.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AM.ActionSystem;
using AM.WindowSystem;
using Sirenix.OdinInspector;
using UnityEngine;

namespace AM.ActionSystem
{
	public class ActionStepWaitForWindowState : ActionStep 
	{
		private enum WindowStateType
		{
			Opened,
			Closed
		}

		[BoxGroup( STEP_GROUP_NAME )]
		[SerializeField]
		[SubclassType( typeof( LandaBexWindow ) )]
		private string m_windowType;
		[BoxGroup( STEP_GROUP_NAME )]
		[SerializeField]
		private WindowStateType m_windowState = WindowStateType.Closed;
		[BoxGroup( STEP_GROUP_NAME )]
		[SerializeField]		
		private bool m_waitForWindowOnStack;

		protected override IEnumerator OnInitialize()
		{
			yield return WindowManager.WaitUntilInitialized();
		}

		protected override IEnumerator OnRun()
		{
			System.Type windowType = Reflection.GetType( m_windowType );
			Window window = WindowManager.Instance.GetOpenWindow( windowType );
			// With this flag set, Closed mode cannot finish until a window of the type has been
			// open.
			if ( m_waitForWindowOnStack )
			{
				while ( window == null )
				{
					yield return null;
					window = WindowManager.Instance.GetOpenWindow( windowType );
				}
			}
			switch ( m_windowState )
			{
				case WindowStateType.Opened:
				{
					// Opened requires the found window's state to be Active.
					while ( window == null || window.state != Window.State.Active )
					{
						yield return null;
						window = WindowManager.Instance.GetOpenWindow( windowType );
					}
					yield break;
				}
				case WindowStateType.Closed:
				{
					// Closed finishes when no window of the type is open or when the found window
					// reports Closed; without m_waitForWindowOnStack it finishes at once if none
					// is open.
					window = WindowManager.Instance.GetOpenWindow( windowType );
					while ( window != null )
					{
						if ( window.state == Window.State.Closed )
						{
							yield break;
						}
						yield return null;
						window = WindowManager.Instance.GetOpenWindow( windowType );
					}
					yield break;
				}
				default:
					throw new ArgumentOutOfRangeException();
			}
		}
	}
}
