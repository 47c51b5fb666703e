/*
 * Step that waits, checking once per frame, until the scene loader's loading screen is hidden or
 * visible as configured; it first waits for the loader to initialize.
 */
using System.Collections;
using AM.ActionSystem;
using Sirenix.OdinInspector;
using UnityEngine;

namespace AM.ActionSystem
{
	public class ActionStepWaitForLoadingScreenState : ActionStep
	{
		public enum LoadingScreenStateType
		{
			Hidden,
			Visible
		}

		[BoxGroup( STEP_GROUP_NAME )]
		[SerializeField]
		private LoadingScreenStateType m_loadingScreenState;

		protected override IEnumerator OnInitialize ()
		{
			yield return SceneLoader.WaitUntilInitialized();
		}

		protected override IEnumerator OnRun()
		{
			// If the screen is already in the wanted state, the step finishes without yielding a
			// frame.
			switch ( m_loadingScreenState )
			{
				case LoadingScreenStateType.Hidden:
				{
					while ( SceneLoader.Instance.IsVisible )
					{
						yield return null;
					}
					yield break;
				}

				case LoadingScreenStateType.Visible:
				{
					while ( !SceneLoader.Instance.IsVisible )
					{
						yield return null;
					}
					yield break;
				}
			}
		}
	}
}
