/*
 * Button that opens a window whose type is picked by name in the inspector. Each click resolves
 * the name to a type, then either adds that window to the window queue or opens it at once,
 * passing along whatever GetContext returns. It can also close the window that was on top before
 * the click. Subclasses override GetContext to supply data, such as the bool that
 * MetaOpenWindowByUserView returns.
 */
using System;
using AM.MetaSystem;
using AM.Utils;
using AM.WindowSystem;
using AM.Workbook;
using Sirenix.OdinInspector;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Meta open window with queue
/// </summary>
public class MetaOpenWindowWithQueueView : MetaView
{
    #region Meta

    [SerializeField]
    private Button m_button;

    [SerializeField][SubclassType(typeof(LandaBexWindow)), NotEmptyOrWhitespace]
    private string m_windowType;

    [SerializeField]
    private bool m_openInQueue;

    [SerializeField]
    private bool m_closeCurrentWindow;

    [SerializeField]
    private bool m_workOnlyOnce;

    #endregion

    /// <summary>
    /// Get context that should be passed to window instance
    /// </summary>
    protected virtual object GetContext()
    {
        // The base version passes no context.
        return null;
    }
    
    //------------------------------------------------------------------------//
    // OVERRIDE METHODS                                                       //
    //------------------------------------------------------------------------//
    /// <inheritdoc />
    public override bool AcceptsObject(MetaObject value)
    {
        // Works without any context and component value
        return true;
    }

    /// <inheritdoc />
    protected override void OnInitialize()
    {
        m_button.OnClickAsObservable().Subscribe(OnButtonClicked).AddTo(this);
    }

    private Type GetWindowType()
    {
        // The type is looked up from the stored name on every click and is not cached.
        return AM.Reflection.GetType(m_windowType);
    }

    private void Open()
    {
        Type type = GetWindowType();
        // Read before opening, so the window closed below is the one that was on top before this
        // click and not the newly opened one.
        Window lastWindow = WindowManager.EarlyInstance.GetTopWindow();

        if (m_openInQueue)
        {
            WindowQueueManager.EarlyInstance.Add(type, GetContext());
        }
        else
        {
            WindowManager.Instance.OpenWindow(type, GetContext());
        }

        // Only a window still in the Opened state is closed; a window in any other state is left
        // alone.
        if (m_closeCurrentWindow && lastWindow != null && lastWindow.state == Window.State.Opened)
        {
            WindowManager.EarlyInstance.CloseWindow(lastWindow);
        }
    }

    private void OnButtonClicked(Unit unit)
    {
        Open();
    }
}
