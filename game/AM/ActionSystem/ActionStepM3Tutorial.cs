using System.Collections;
using UnityEngine;

namespace AM.ActionSystem
{
    /// <summary>
    /// Tutorial step that restricts the board to a field slot.
    /// </summary>
    public class ActionStepM3Tutorial : ActionStep
    {
        #region STEP METHODS

        [SerializeField]
        private M3_Utils.Direction m_direction = M3_Utils.Direction.Right;

        [SerializeField]
        private Vector2Int m_fieldPosition;

        private bool m_waitingForStepComplete = false;

        protected override IEnumerator OnInitialize()
        {
            return null;
        }

        /// <summary>
        /// Finishes at once without a board; otherwise it holds the step until the board reports
        /// the tutorial step completed.
        /// </summary>
        protected override IEnumerator OnRun()
        {
            if (M3_Board.Instance == null)
                yield break;

            // Register for the step complete callback.
            M3_EventSystem.OnTutorialStepCompleted += TutorialStepCompleted;

            // Set board mode based on settings
            M3_Board.Instance.SetTutorialMode(m_fieldPosition, m_direction);

            // Start waiting for the event to finish
            m_waitingForStepComplete = true;

            while (m_waitingForStepComplete)
                yield return null;
        }

        /// <summary>
        /// Removes its own handler so repeated runs don't stack subscriptions.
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
