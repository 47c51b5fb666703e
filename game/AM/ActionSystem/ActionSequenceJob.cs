using System.Collections;
using System.Collections.Generic;
using UniRx;
using UniRx.Triggers;
using UnityEngine;

namespace AM.ActionSystem
{
    /// <summary>
    /// Runs one sequence: waits for its start conditions, then runs steps in order, starting
    /// parallel steps alongside the step before them.
    /// </summary>
    class ActionSequenceJob
    {
        private readonly ActionSequence m_actionSequence;
        private Queue<ActionStep> m_stepsQueue = new Queue<ActionStep>(10);
        private readonly List<ActionStep> m_runningSteps = new List<ActionStep>(1);

        internal ActionSequenceJob(ActionSequence actionSequence)
        {
            m_actionSequence = actionSequence;
        }

        internal IEnumerator ActionCoroutine()
        {
            if (m_actionSequence == null)
            {
                yield break;
            }

            // Destroying the sequence mid-run would skip the normal finish notification, so it is
            // also sent on destroy.
            m_actionSequence.OnDestroyAsObservable().Subscribe(_ =>
            {
                if (ActionManager.Initialized)
                    ActionManager.Instance.NotifySequenceFinished(m_actionSequence);
            }).AddTo(ActionManager.Instance);

            m_actionSequence.SequenceState = ActionSequence.State.Waiting;
            yield return m_actionSequence.WaitUntilCanStart();

            m_actionSequence.SequenceState = ActionSequence.State.Running;
            ActionManager.EarlyInstance.NotifySequenceStarted(m_actionSequence);
            yield return ActionSequenceCoroutine();
            // One extra frame before marking the sequence Finished.
            yield return null;
            m_actionSequence.SequenceState = ActionSequence.State.Finished;
            ActionManager.EarlyInstance.NotifySequenceFinished(m_actionSequence);
        }

        private IEnumerator ActionSequenceCoroutine()
        {
            ClearSteps();
            LoadSteps();

            while (true)
            {
                // Waits until every step in the current batch has finished before taking the next
                // one.
                while (m_runningSteps.Count > 0)
                {
                    m_runningSteps.RemoveAll(t => t.IsCompleted);
                    yield return null;
                }

                var step = m_stepsQueue.Count == 0 ? null : m_stepsQueue.Dequeue();

                if (step == null && m_stepsQueue.Count > 0)
                {
                    continue;
                }

                // An empty queue means all steps ran, and the sequence is stored as completed.
                if (step == null)
                {
                    m_actionSequence.IsCompleted = true;
                    yield break;
                }

                step.Invoke();
                m_runningSteps.Add(step);

                // Following steps with WaitUntilPreviousStepCompleted off start in the same frame.
                // E.g. flags [true, false, false, true] run steps 1 to 3 together, then step 4
                // alone.
                while (m_stepsQueue.Count > 0)
                {
                    step = m_stepsQueue.Peek();

                    if (step == null || step.WaitUntilPreviousStepCompleted)
                    {
                        break;
                    }

                    m_stepsQueue.Dequeue();
                    m_runningSteps.Add(step);
                    step.Invoke();
                }

                yield return null;
            }
        }

        private void ClearSteps()
        {
            m_stepsQueue.Clear();
            m_runningSteps.Clear();
        }

        private void LoadSteps()
        {
            // Copies the serialized step list so dequeuing does not change the sequence.
            m_stepsQueue = new Queue<ActionStep>(m_actionSequence.ActionSteps);
        }
    }
}
