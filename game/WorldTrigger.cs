/*
 * Base for the triggers: subclasses detect an event and call InvokeAction, which runs the world
 * action and then the UnityEvent.
 */
using AM;
using UnityEngine;
using UnityEngine.Events;

public abstract class WorldTrigger : MonoBehaviour
{
    [SerializeField] protected WorldActionBase m_actionToPerform;
    [SerializeField] protected UnityEvent m_unityActionToPerform;

    protected void InvokeAction()
    {
        // While this component is disabled or its object is inactive, events are dropped, not
        // deferred.
        if (isActiveAndEnabled)
        {
            m_actionToPerform?.Invoke();
            m_unityActionToPerform?.Invoke();
        }
    }
}
