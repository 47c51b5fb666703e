/*
 * Turns the tutorial helper manager's input blocker on or off according to the chosen operation,
 * after waiting for that manager to initialize, then yields one frame.
 */
using System.Collections;
using Sirenix.OdinInspector;
using UnityEngine;

namespace AM.ActionSystem
{
    public class ActionStepTutorialInputBlocker : ActionStep
    {
        #region STEP PARAMETERS

        private enum InputBlockerActionType { Activate, Deactivate }

        [SerializeField]
        [BoxGroup("Action")]
        private InputBlockerActionType m_operation;
        #endregion

        #region STEP METHODS

        protected override IEnumerator OnInitialize()
        {
            yield return TutorialHelperManager.WaitUntilInitialized();
        }

        protected sealed override IEnumerator OnRun()
        {
            // Activate sets the blocker to true, and Deactivate sets it to false.
            TutorialHelperManager.Instance.InputBlockerActive = m_operation == InputBlockerActionType.Activate;

            yield return null;
        }
        #endregion
    }
}
