/*
 * A scene component that describes one scripted sequence: its steps, its start conditions, whether
 * it autostarts, and its type and state. Completion is kept both in a local flag and in the
 * ActionSequenceData reached through the meta Context, and either source can mark it done. At
 * Start it waits for ActionManager and registers itself. WaitUntilCanStart then gates it on
 * prerequisite sequences and conditions.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using JetBrains.Annotations;
using AM.MetaSystem;
using Sirenix.OdinInspector;

namespace AM.ActionSystem
{
    public class ActionSequence : MetaView<ActionSequenceData>
    {
        [BoxGroup("General"), SerializeField] private bool m_autostart;
        [BoxGroup("General"), SerializeField] private Type m_type = Type.Unspecified;
        [BoxGroup("General"), SerializeField, ReadOnly] private State m_state;

        [SerializeField] private List<ICondition> m_requiredConditions = new List<ICondition>();
        [SerializeField] private List<ActionStep> m_actionSteps = new List<ActionStep>();
        [SerializeField] private List<ActionCondition> m_conditions;

        private bool m_isCompleted;

        public bool Autostart => m_autostart;

        /// <summary>
        /// Reads as completed if either the local flag or the data says so. The setter writes both,
        /// so setting false clears both.
        /// </summary>
        public bool IsCompleted
        {
            get
            {
                var data = GetData();
                return data != null
                    ? data.IsCompleted || m_isCompleted
                    : m_isCompleted;
            }
            set
            {
                m_isCompleted = value;
                var data = GetData();
                if (data != null)
                {
                    data.IsCompleted = value;
                }
            }
        }

        public List<ActionStep> ActionSteps => m_actionSteps;

        public State SequenceState
        {
            get => m_state;
            internal set => m_state = value;
        }

        public Type SequenceType => m_type;

        /// <summary>
        /// Waits in a fixed order: data prerequisites first, then each required condition, then
        /// each extra condition, one at a time until each reports true. Null entries are skipped.
        /// </summary>
        public IEnumerator WaitUntilCanStart()
        {
            var data = GetData();

            if (data != null)
            {
                yield return data.WaitUntilCanStart();
            }

            foreach (var condition in m_requiredConditions)
            {
                if (condition != null)
                {
                    yield return condition.WaitForConditionResultTrue();
                }
            }

            // m_conditions has no initializer, so it can be null here.
            if (m_conditions != null)
            {
                foreach (var condition in m_conditions)
                {
                    if (condition != null)
                    {
                        yield return condition.WaitForConditionResultTrue();
                    }
                }
            }
        }

        private IEnumerator Start()
        {
            yield return ActionManager.WaitUntilInitialized();
            ActionManager.Instance.RegisterActionSequence(this);
        }

        private void OnDestroy()
        {
            if (ActionManager.Initialized)
            {
                ActionManager.Instance.UnregisterActionSequence(this);
            }
        }

        public enum State
        {
            Initializing, Waiting, Running, Finished
        }

        public enum Type
        {
            Unspecified, Tutorial, CutScene
        }

        /// <summary>
        /// Without a Context this logs an error and returns null, so IsCompleted falls back to the
        /// local flag alone.
        /// </summary>
        private ActionSequenceData GetData()
        {
            if (Context == null)
            {
                Debug.LogError($"ActionSequence {transform.FullPath()} doesn't have component Context");
                return null;
            }

            return GetObject();
        }
    }
}
