/*
 * Action step that waits for the window manager to initialize, then waits until a window of the
 * configured type is open and fully opened, and then closes it.
 */
using System;
using System.Collections;
using AM;
using AM.ActionSystem;
using AM.WindowSystem;
using Sirenix.OdinInspector;
using UnityEngine;

public class ActionStepCloseWindow : ActionStep
{
    [SubclassType(typeof(LandaBexWindow))]
    [BoxGroup("Action")]
    [SerializeField]
    private string m_windowType;

    protected override IEnumerator OnInitialize()
    {
        yield return WindowManager.WaitUntilInitialized();
    }

    /// <summary>
    /// Subclasses can override this to choose the window type in code; the base resolves the
    /// serialized type name by reflection.
    /// </summary>
    protected virtual Type GetWindowType()
    {
        return AM.Reflection.GetType(m_windowType);
    }

    protected sealed override IEnumerator OnRun()
    {
        Type windowType = GetWindowType();
        var window = WindowManager.Instance.GetOpenWindow(windowType);
        // Polls once per frame, so the step never finishes if such a window never opens.
        while (window == null)
        {
            yield return null;
            window = WindowManager.Instance.GetOpenWindow(windowType);
        }
        // Waits through any state before Opened, so CloseWindow only ever receives a fully opened
        // window.
        while (window.state != Window.State.Opened)
        {
            yield return null;
        }
        WindowManager.Instance.CloseWindow(window);
    }
}
