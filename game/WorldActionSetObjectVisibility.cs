/*
 * Action that activates or deactivates every listed GameObject, depending on the single
 * m_setVisible flag.
 */
using System.Collections.Generic;
using UnityEngine;

public class WorldActionSetObjectVisibility : WorldActionBase
{
    [SerializeField] private List<GameObject> m_targetObjects;
    [SerializeField] private bool m_setVisible;
    
    protected override void ExecuteAction()
    {
        // All listed objects get the same state, applied in list order.
        foreach (GameObject obj in m_targetObjects)
        {
            obj.SetActive(m_setVisible);
        }
    }
}
