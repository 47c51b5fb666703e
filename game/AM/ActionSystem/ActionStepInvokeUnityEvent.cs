/*
 * Fires the inspector-configured UnityEvent once when the step runs, skipping it if the field is
 * null, then waits one frame before the step finishes.
 */
using System.Collections;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;

namespace AM.ActionSystem
{
    public class ActionStepInvokeUnityEvent : ActionStep
    {
        [BoxGroup("Action")]
        [SerializeField]
        private UnityEvent m_event = new UnityEvent();

        protected override IEnumerator OnRun()
        {
            if (m_event != null)
            {
                m_event.Invoke();
            }

            yield return null;
        }
    }
}
