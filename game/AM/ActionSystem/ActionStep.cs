using System.Collections;
using Sirenix.OdinInspector;
using UnityEngine;

namespace AM.ActionSystem
{
    /// <summary>
    /// Base step that goes through Ready, Initializing, Running, Finalizing and Finished;
    /// subclasses supply the phase coroutines.
    /// </summary>
    public abstract class ActionStep : MonoBehaviour
    {
        /// <summary>
        /// Inspector group of the settings each step adds (BoxGroup name).
        /// </summary>
        protected const string STEP_GROUP_NAME = "Action";

        private ActionStepState m_state;
        /// <summary>
        /// Checked once at start; if false, the step is skipped (marked Finished without running).
        /// </summary>
        [BoxGroup("Conditions")] [InfoBox("The condition below is not blocking. If test fails, action will be skipped.")] [SerializeField]
        private ActionCondition m_executionCondition;

        [BoxGroup("Conditions")] [SerializeField]
        private bool m_waitUntilPreviousStepCompleted = true;
        
        private Coroutine m_stepCoroutine;
        private bool m_skip;
        
        public ActionStepState State { get => m_state; set => m_state = value; }
        public bool WaitUntilPreviousStepCompleted => m_waitUntilPreviousStepCompleted;
        public bool IsCompleted => m_state == ActionStepState.Finished;
        public bool IsRunning => m_state == ActionStepState.Running;

        /// <summary>
        /// Each call starts a new coroutine on this component, so the step's GameObject must be
        /// active.
        /// </summary>
        internal void Invoke()
        {
            m_stepCoroutine = StartCoroutine(StepStartCoroutine());
        }

        private IEnumerator StepStartCoroutine()
        {
            // Only Ready steps start, so a step that has already run is not rerun.
            if (m_state != ActionStepState.Ready)
            {
                Debug.LogWarning("Can't activate step which is not ready: " + name + ", state: " + m_state);
                yield break;
            }

            if (m_executionCondition != null && !m_executionCondition.GetConditionResult())
            {
                m_state = ActionStepState.Finished;
                yield break;
            }
            
            m_state = ActionStepState.Initializing;
            yield return DoInitialize();

            // A skip requested during initialization bypasses the run phase but still finalizes.
            if (!m_skip)
            {
                yield return DoRun();
            }

            yield return DoFinalize();
        }

        protected virtual IEnumerator OnInitialize()
        {
            return null;
        }

        protected virtual IEnumerator OnRun()
        {
            return null;
        }

        protected virtual IEnumerator OnFinalize()
        {
            return null;
        }

        protected virtual IEnumerator OnPostFinalize()
        {
            return null;
        }

        private IEnumerator DoInitialize()
        {
            yield return OnInitialize();
            m_state = ActionStepState.Running;
        }

        private IEnumerator DoRun()
        {
            yield return OnRun();
            m_state = ActionStepState.Finalizing;
        }

        private IEnumerator DoFinalize()
        {
            yield return OnFinalize();
            // Finished is set before OnPostFinalize, so waiters continue while post-finalize work
            // may still be running.
            m_state = ActionStepState.Finished;
            yield return OnPostFinalize();
        }

        public IEnumerator WaitUntilCompleted()
        {
            while (m_state != ActionStepState.Finished)
            {
                yield return null;
            }
        }

        /// <summary>
        /// Ready steps finish at once. Steps in Initializing or later phases only record the skip.
        /// Running steps are stopped and finalized directly.
        /// </summary>
        public void Skip()
        {
            m_skip = true;

            if (m_state == ActionStepState.Ready)
            {
                m_state = ActionStepState.Finished;
                return;
            }

            if (m_state == ActionStepState.Initializing || m_state == ActionStepState.Finalizing || m_state == ActionStepState.Finished)
                return;

            if (m_stepCoroutine != null)
            {
                StopCoroutine(m_stepCoroutine);
                m_stepCoroutine = null;
            }

            m_state = ActionStepState.Finalizing;
            StartCoroutine(DoFinalize());
        }
    }
}
