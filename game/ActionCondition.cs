/*
 * Condition component whose result is the subclass's IsTrue, inverted when the General-group flag
 * is set. Callers either read the result once or yield on WaitForConditionResultTrue.
 */
using System.Collections;
using Sirenix.OdinInspector;
using UnityEngine;

public abstract class ActionCondition : MonoBehaviour, ICondition
{
    /// <summary>
    /// Inspector group of the settings each condition adds (BoxGroup name).
    /// </summary>
    protected const string CONDITION_GROUP_NAME = "Condition";

    [BoxGroup("General")]
    [SerializeField]
    private bool m_not;

    protected abstract bool IsTrue();
    
    public IEnumerator WaitForConditionResultTrue()
    {
        // Rechecks once per frame, so the coroutine never ends if the condition never holds.
        while (!GetConditionResult())
        {
            yield return null;
        }
    }

    public bool GetConditionResult()
    {
        return m_not ? !IsTrue() : IsTrue();
    }
}
