/*
 * An action step that moves the initial flow to the state chosen in the inspector, through the
 * MetaInitialFlow singleton, and then finishes after one frame.
 */
using System.Collections;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

namespace AM.ActionSystem
{
    public class ActionStepInitialFlowSetStep : ActionStep
    {
        [BoxGroup("Action"), SerializeField] private MetaInitialFlowState m_initialFlowState;
        
        protected override IEnumerator OnRun()
        {
            Debug.Log("ActionStepInitialFlowSetStep: OnRun, calling SetStep");
            MetaInitialFlow.Instance.SetStep(m_initialFlowState);
            yield return null;
        }
    }
}
