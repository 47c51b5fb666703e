/*
 * Action that invokes each listed child action in array order. Every child applies its own delay
 * and condition, so a delayed child does not hold back the ones after it.
 */
using UnityEngine;

public class WorldActionsSequence : WorldActionBase
{
    [SerializeField] private WorldActionBase[] m_actions;

    public WorldActionBase[] Actions
    {
        get { return m_actions; }
        set { m_actions = value; }
    }

    protected override void ExecuteAction()
    {
        foreach (WorldActionBase action in m_actions)
        {
            if (action == null)
            {
                // A null entry is logged with this object's full hierarchy path and skipped, and
                // the rest still run.
                Debug.LogError("WorldActionsSequence: one of actions is null in object " + TDHelpers.FullPath(transform));
            }
            else
            {
                action.Invoke();
            }
        }
    }
}
