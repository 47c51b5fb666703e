/*
 * A condition that can be checked now or awaited in a coroutine until true.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public interface ICondition
{
    bool GetConditionResult();
    IEnumerator WaitForConditionResultTrue();
}
