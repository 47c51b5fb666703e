/*
 * Action that passes each configured action sequence to the ActionManager in list order, and does
 * nothing if the manager is not yet initialized.
 */
using System.Collections.Generic;
using AM;
using AM.ActionSystem;
using UnityEngine;

public class WorldActionInvokeActionSequence : WorldActionBase
{
    protected override void ExecuteAction()
    {
        if (!ActionManager.Initialized)
        {
            return;
        }

        foreach (ActionSequence actionSequence in m_actionSequence)
        {
            ActionManager.Instance.CallAction(actionSequence);
        }
    }

    /// <summary>
    /// Each entry is handed to ActionManager.CallAction separately.
    /// </summary>
    [SerializeField] private List<ActionSequence> m_actionSequence = new List<ActionSequence>();
}
