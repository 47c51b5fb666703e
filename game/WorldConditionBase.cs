/*
 * Base condition: subclasses override IsTrue, and GetConditionResult negates that result when
 * m_reverse is set. The base IsTrue always returns true, so a bare component reads false only when
 * reversed.
 */
using System.Collections;
using UnityEngine;

public class WorldConditionBase : MonoBehaviour, ICondition
{
    [SerializeField] private bool m_reverse = false;

    protected virtual bool IsTrue()
    {
        return true;
    }

    public bool GetConditionResult()
    {
        if (m_reverse == false)
        {
            return IsTrue();
        }
        else
        {
            return !IsTrue();
        }
    }

    /// <summary>
    /// Coroutine that polls once per frame until the condition, reverse flag included, holds.
    /// </summary>
    public IEnumerator WaitForConditionResultTrue()
    {
        while (!GetConditionResult())
        {
            yield return null;
        }
    }
}
