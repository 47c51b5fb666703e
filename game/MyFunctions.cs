using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Small hierarchy helpers shared by the world conditions and actions.
/// </summary>
public static class MyFunctions
{
    /// <summary>
    /// Components of type T on the direct children of the parent, in hierarchy order. Children
    /// without such a component are skipped, and deeper descendants are not searched.
    /// </summary>
    public static List<T> GetImmediateChildren<T>(Transform parent) where T : Component
    {
        var result = new List<T>(parent.childCount);

        for (int i = 0; i < parent.childCount; i++)
        {
            var component = parent.GetChild(i).GetComponent<T>();
            if (component != null)
            {
                result.Add(component);
            }
        }

        return result;
    }
}
