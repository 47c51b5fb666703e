/*
 * Action that opens a window whose type is stored as a type name string and resolved by reflection
 * when the action runs.
 */
using System;
using AM;
using UnityEngine;

public class WorldActionOpenWindow : WorldActionBase
{
    [SubclassType(typeof(LandaBexWindow))] 
    [SerializeField] private string m_windowType;

    protected override void ExecuteAction()
    {
        Type windowType = GetWindowType();
        AM.WindowSystem.WindowManager.Instance.OpenWindow(windowType);
    }

    /// <summary>
    /// Virtual so that subclasses can choose the window type in another way than the serialized
    /// name.
    /// </summary>
    protected virtual Type GetWindowType()
    {
        return Reflection.GetType(m_windowType);
    }
}
