/*
 * Closes open windows when the sibling SceneLoader's loading screen changes visibility, for as
 * long as this component is enabled. When the screen shows, it waits five update frames and, if a
 * loading screen is still visible, closes every open window. When the screen hides, unless
 * m_closeOnlyOnShow is set, it closes open windows except ignored types. Subscriptions are held in
 * m_subs, replaced on enable and disposed on disable.
 */
using AM;
using AM.LocaleSystem;
using AM.WindowSystem;
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UniRx.Async;
using UnityEngine;

[RequireComponent(typeof(SceneLoader))]
public class SceneLoaderWindowCloser : MonoBehaviour 
{
    [SerializeField]
    private bool m_closeWindowsOnLoadingScreenVisibilityChange = true;
    [SerializeField]
    private bool m_closeOnlyOnShow = false;

    /// <summary>
    /// Window types listed here survive the close that runs when the loading screen hides, but not
    /// the close that runs when it shows.
    /// </summary>
    private List<Type> m_ignoredWindows = new List<Type>()
    {
        typeof(MetaWindow_TLEWinterEvent)
    };

    private CompositeDisposable m_subs;

    private void OnEnable()
    {
        // Disposing the previous set keeps a repeated OnEnable from leaving duplicate
        // subscriptions.
        m_subs?.Dispose();
        m_subs = new CompositeDisposable();

        var loader = GetComponent<SceneLoader>();

        // The five-frame delay and the later IsVisible check on SceneLoader.EarlyInstance skip the
        // close if the loading screen has been hidden again in the meantime.
        loader.OnLoadingScreenVisibilityChange.Where(visible => m_closeWindowsOnLoadingScreenVisibilityChange && WindowManager.Instantiated && visible)
            .DelayFrame(5, FrameCountType.Update)
            .Where(_ => SceneLoader.EarlyInstance.IsVisible)
            .Subscribe(_ => {

                WindowManager.EarlyInstance.CloseAllWindows(false, w => w != null && w.state == Window.State.Open);
            }).AddTo(this, m_subs);

        loader.OnLoadingScreenVisibilityChange.Where(visible => !visible && !m_closeOnlyOnShow && m_closeWindowsOnLoadingScreenVisibilityChange && WindowManager.Instantiated)
            .Subscribe(_ => WindowManager.EarlyInstance.CloseAllWindows(false, WindowFilter))
            .AddTo(this, m_subs);
    }

    bool WindowFilter(Window w)
    {
        return w != null && w.state == Window.State.Open && !m_ignoredWindows.Contains(w.GetType());
    }

    private void OnDisable()
    {
        if (m_subs == null)
            return;

        m_subs.Dispose();
        m_subs = null;
    }



}
