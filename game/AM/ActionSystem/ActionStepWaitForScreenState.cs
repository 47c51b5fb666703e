/*
 * Step that waits until the current canvas screen, matched by exact runtime type against a type
 * name, reaches the opening, opened, closing or closed state. It waits for the screen manager to
 * initialize, resolves the type once, then re-reads the current screen after each frame.
 */
using System;
using System.Collections;
using AM.ActionSystem;
using AM.ScreenSystem;
using Sirenix.OdinInspector;
using UnityEngine;
using Screen = AM.ScreenSystem.Screen;

namespace AM.ActionSystem
{
	public class ActionStepWaitForScreenState : ActionStep
	{
		private enum ScreenStateType
		{
			Opening,
			Opened,
			Closing,
			Closed
		}

		[BoxGroup( STEP_GROUP_NAME )]
		[SerializeField]
		[SubclassType( typeof( CanvasScreen ) )]
		private string m_screenType;
		[BoxGroup( STEP_GROUP_NAME )]
		[SerializeField]
		private ScreenStateType m_screenState = ScreenStateType.Closed;

		protected override IEnumerator OnInitialize()
		{
			yield return CanvasScreenManager.WaitUntilInitialized();
		}

		protected override IEnumerator OnRun()
		{
			System.Type screenType = Reflection.GetType( m_screenType );
			Screen screen = CanvasScreenManager.Instance.Current;
			switch ( m_screenState )
			{
				case ScreenStateType.Opening:
				{
					// Opening only needs the wanted type to become current; its state is not
					// checked.
					while ( screen == null || screen.GetType() != screenType )
					{
						yield return null;
						screen = CanvasScreenManager.Instance.Current;
					}
					yield break;
				}
				
				case ScreenStateType.Opened:
				{
					// Opened also needs that screen's state to be Opened.
					while ( screen == null || ( screen.GetType() != screenType || screen.state != Screen.State.Opened ) )
					{
						yield return null;
						screen = CanvasScreenManager.Instance.Current;
					}
					yield break;
				}

				case ScreenStateType.Closing:
				{
					// Closing ends as soon as another screen or no screen is current, or the
					// matching screen is closing or closed; it does not wait for the type to
					// appear first.
					while ( screen != null && screen.GetType() == screenType && ( screen.state != Screen.State.Closing && screen.state != Screen.State.Closed ) )
					{
						yield return null;
						screen = CanvasScreenManager.Instance.Current;
					}
					yield break;
				}

				case ScreenStateType.Closed:
				{
					// Closed likewise ends at once when the matching screen is not current.
					while ( screen != null && screen.GetType() == screenType && ( screen.state != Screen.State.Closed ) )
					{
						yield return null;
						screen = CanvasScreenManager.Instance.Current;
					}
					yield break;
				}
			}
		}
	}
}
