/*
 * Trigger that runs its action when the window manager reports a closed window of the configured
 * type whose state equals the chosen state, Closed by default. If the manager is not initialized
 * at Start, no subscription is made.
 */
using AM;
using AM.WindowSystem;
using UnityEngine;

public class OnWindowClosedTrigger : WorldTrigger
{
    [SerializeField] private Window.State m_windowState = Window.State.Closed;
    [SubclassType(typeof(LandaBexWindow))]
    [SerializeField] private string m_windowType;
    
    protected void Start()
    {
        if (WindowManager.Initialized)
        {
            WindowManager.Instance.WindowClosed += OnWindowClosed;
        }
    }

    private void OnWindowClosed(Window window)
    {
        // The type must match exactly, so subclasses of the configured window type do not fire.
        if (window.GetType() != AM.Reflection.GetType(m_windowType))
        {
            return;
        }

        if (window.state == m_windowState)
        {
            InvokeAction();
        }
    }

    private void OnDestroy()
    {
        if (WindowManager.Initialized)
        {    
            WindowManager.Instance.WindowClosed -= OnWindowClosed;
        }
    }
}
