/*
 * Condition that holds only when every condition component on an immediate child holds, each with
 * its own reverse flag applied.
 */
using System.Collections.Generic;

public class WorldConditionAnd : WorldConditionBase
{
    protected override bool IsTrue()
    {
        // The children are collected again on each call, so added or removed children count right
        // away.
        List<WorldConditionBase> conditions = MyFunctions.GetImmediateChildren<WorldConditionBase>(transform);

        for (int i = 0; i < conditions.Count; i++)
        {
            if (conditions[i].GetConditionResult() == false)
            {
                // Stops at the first false child; with no children the result is true.
                return false;
            }
        }

        return true;
    }
}
