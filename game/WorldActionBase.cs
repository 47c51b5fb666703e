/*
 * Base for scene actions: Invoke either runs ExecuteAction at once or first waits for an optional
 * delay in seconds and then for an optional condition. When both are set, the delay comes first
 * and the condition is then polled once per frame. For example, with a 2 second delay and a
 * condition, the action runs on the first frame after 2 seconds in which the condition holds.
 * Subclasses override only ExecuteAction.
 */
using System.Collections;
using UnityEngine;

public class WorldActionBase : MonoBehaviour
{
    [SerializeField] private float m_delay = 0;
    [SerializeField] private WorldConditionBase m_condition;

    /// <summary>
    /// Returns at once when a coroutine is started, so callers do not wait for a delayed or
    /// conditional action.
    /// </summary>
    public virtual void Invoke()
    {
        if (m_delay > 0)
        {
            StartCoroutine(Delay());
        }
        else if (m_condition != null)
        {
            StartCoroutine(WaitUntilCanStart());
        }
        else
        {
            ExecuteAction();
        }
    }

    [ContextMenu("Execute action")]
    public void ExecuteActionDebug()
    {
        ExecuteAction();
    }

    protected virtual void ExecuteAction()
    {
    }

    private IEnumerator Delay()
    {
        yield return new WaitForSeconds(m_delay);

        if (m_condition != null)
        {
            while (!m_condition.GetConditionResult())
            {
                yield return null;
            }
        }
        
        ExecuteAction();
    }

    /// <summary>
    /// The null check repeats Invoke's test, so this coroutine also works when m_condition is not
    /// set.
    /// </summary>
    private IEnumerator WaitUntilCanStart()
    {
        if (m_condition != null)
        {
            while (!m_condition.GetConditionResult())
            {
                yield return null;
            }
        }
        
        ExecuteAction();
    }
}
