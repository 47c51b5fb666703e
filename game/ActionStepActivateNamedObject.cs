/*
 * Action step that shows or hides a scene object found by its global name in the named-object
 * registry. It does nothing when no board instance exists or the registry is not initialized.
 */
using System.Collections;
using AM;
using AM.ActionSystem;
using AM.Utils;
using UnityEngine;

public class ActionStepActivateNamedObject : ActionStep
{
    [SerializeField] private ActionStepActivate.ActivationType m_mode;
    [SerializeField] private string m_objGlobalName;
    
    protected override IEnumerator OnRun()
    {
        if (M3_Board.Instance == null)
        {
            yield break;
        }
        if (NamedObjectsManager.Initialized)
        {
            var obj = NamedObjectsManager.Instance.Find(m_objGlobalName);
            // A missing name is treated as an error, not a skip, and the exception ends the step.
            if (obj == null)
            {
                throw new System.NullReferenceException($"Object {m_objGlobalName} not found.");
            }
            
            // Any mode other than Show hides the object.
            Utils.Helpers.SetActive(obj, m_mode == ActionStepActivate.ActivationType.Show);
        }
    }
}
