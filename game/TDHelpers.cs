/*
 * Static helpers: building a transform's hierarchy path, an All check that passes on null or empty
 * input, and closing an open window of a given type, waiting if it is still opening.
 */
using AM;
using AM.SaveSystem;
using AM.WindowSystem;
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;

public static class TDHelpers
{
    public static string FullPath(this Transform t)
    {
        string fullPath = t.name;
        
        // Walks up to the root, prefixing each parent's name, so a Button under Panel under Canvas
        // yields Canvas/Panel/Button.
        while (t.parent != null)
        {
            t = t.parent;
            fullPath = $"{t.name}/{fullPath}";
        }

        return fullPath;
    }

    public static bool AllOrEmpty<T>(this IEnumerable<T> array, Func<T, bool> selector)
    {
        // Null and empty sequences both count as true, as do sequences where every element
        // matches.
        return array == null || !array.Any() || array.All(selector);
    }

    public static void CloseWindow<T>(Component addTo, float interval = 0.5f, float timeout = 30f) where T : LandaBexWindow
    {
        if (!WindowManager.Initialized)
            return;

        var window = WindowManager.Instance.GetOpenWindow(typeof(T));
        if (window != null)
        {
            // A window that is closing or in any other state is left alone.
            if (window.state == Window.State.Open)
            {
                WindowManager.Instance.CloseWindow(window);
            }
            else if (window.state == Window.State.Opening || window.state == Window.State.Initializing)
            {
                // Checks every interval seconds until the window reaches Open, closes it once, and
                // stops waiting after timeout seconds; the subscription is tied to addTo. The
                // defaults give up to 60 checks over 30 seconds.
                Observable.Interval(TimeSpan.FromSeconds(interval)).Where(_ => window != null && window.state == Window.State.Open && WindowManager.Initialized)
                    .Timeout(TimeSpan.FromSeconds(timeout))
                    .Take(1)
                    .Subscribe(_ => WindowManager.Instance.CloseWindow(window))
                    .AddTo(addTo);
            }
        }

        return;
    }
}
