/*
 * Combines a serialized list of child conditions with AND or OR. Each child is asked through
 * GetConditionResult, and evaluation stops at the first result that settles the outcome.
 */
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;

namespace AM.ActionSystem
{
    public enum ActionConditionOperationType 
    { 
        AND,
        OR
    }
    public class ActionMultiCondition : ActionCondition
    {
        [SerializeField, BoxGroup("Condition")]
        List<ActionCondition> m_conditions = new List<ActionCondition>();
        [SerializeField, BoxGroup("Condition")]
        ActionConditionOperationType m_operationType;
        protected override bool IsTrue()
        {
            switch(m_operationType)
            {
                case ActionConditionOperationType.AND:
                {
                    // With an empty list, AND yields true.
                    foreach(var c in m_conditions)
                    {
                        if (false == c.GetConditionResult())
                            return false;
                    }
                    return true;
                }
                case ActionConditionOperationType.OR:
                {
                    // With an empty list, OR yields false.
                    foreach (var c in m_conditions)
                    {
                        if (c.GetConditionResult())
                            return true;
                    }
                    return false;
                }
            }
            // Only an operation value outside AND and OR reaches this line.
            return true;
        }
    }
}
