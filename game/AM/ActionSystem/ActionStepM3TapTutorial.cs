using System.Collections;
using UnityEngine;

namespace AM.ActionSystem
{
    /// <summary>
    /// Tutorial step that restricts tapping to a field slot.
    /// </summary>
    public class ActionStepM3TapTutorial : ActionStep
    {
        #region STEP METHODS

        [SerializeField]
        private Vector2Int m_fieldPosition;

        private bool m_waitingForStepComplete = false;

        protected override IEnumerator OnInitialize()
        {
            return null;
        }

        /// <summary>
        /// Does nothing and finishes at once when no board exists; otherwise it blocks until the
        /// tutorial step completed event fires.
        /// </summary>
        protected override IEnumerator OnRun()
        {
            if (M3_Board.Instance == null)
                yield break;

            // Register for the step complete callback.
            M3_EventSystem.OnTutorialStepCompleted += TutorialStepCompleted;

            // Set input mode based on settings
            M3_Input.Instance.SetTutorialTapMode(m_fieldPosition);

            // Start waiting for the event to finish
            m_waitingForStepComplete = true;

            while (m_waitingForStepComplete)
                yield return null;
        }

        /// <summary>
        /// Unsubscribes itself, so each run must subscribe again.
        /// </summary>
        private void TutorialStepCompleted()
        {
            // Unregister for the callback, and stop waiting.
            M3_EventSystem.OnTutorialStepCompleted -= TutorialStepCompleted;
            m_waitingForStepComplete = false;
        }
        #endregion
    }
}
