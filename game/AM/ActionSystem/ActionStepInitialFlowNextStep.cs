/*
 * An action step that only logs an error marking itself deprecated and finishes after one frame.
 */
using System.Collections;
using UnityEngine;

namespace AM.ActionSystem
{
    public class ActionStepInitialFlowNextStep : ActionStep
    {
        protected override IEnumerator OnRun()
        {
            Debug.LogError("ActionStepInitialFlowNextStep: action is deprecated");
            yield return null;
        }
    }
}
