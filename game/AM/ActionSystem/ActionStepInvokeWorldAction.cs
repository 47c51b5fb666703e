/*
 * Calls Invoke on the assigned WorldActionBase when the step runs, does nothing if none is
 * assigned, and then waits one frame before finishing.
 */
using System.Collections;
using Sirenix.OdinInspector;
using UnityEngine;

namespace AM.ActionSystem
{
    public class ActionStepInvokeWorldAction : ActionStep
    {
        [BoxGroup("Action")]
        [SerializeField]
        private WorldActionBase m_worldAction;

        protected override IEnumerator OnRun()
        {
            if (m_worldAction != null)
            {
                m_worldAction.Invoke();
            }

            yield return null;
        }
    }
}
