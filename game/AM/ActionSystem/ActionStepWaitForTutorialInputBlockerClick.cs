/*
 * Step that waits for a click on the tutorial input blocker: it waits for the tutorial helper to
 * initialize, subscribes to its click event when running, polls the flag each frame and
 * unsubscribes in OnFinalize.
 */
using System.Collections;
using System.Collections.Generic;
using AM.ActionSystem;
using UnityEngine;

namespace AM.ActionSystem
{
	public class ActionStepWaitForTutorialInputBlockerClick : ActionStep 
	{		
		private bool m_clicked;

		protected override IEnumerator OnInitialize()
		{			
			yield return TutorialHelperManager.WaitUntilInitialized();
		}

		protected override IEnumerator OnRun()
		{
			// Subscribed only once running, so clicks made before OnRun do not count.
			TutorialHelperManager.Instance.InputBlockerClicked += OnInputBlockerClicked;
			while ( !m_clicked )
			{
				yield return null;
			}
		}

		private void OnInputBlockerClicked()
		{
			m_clicked = true;
		}

		protected override IEnumerator OnFinalize()
		{
			TutorialHelperManager.Instance.InputBlockerClicked -= OnInputBlockerClicked;
			yield return null;
		}
	}
}
