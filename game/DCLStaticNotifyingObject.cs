/*
 * Forwards streaming state changes to every IDCLStateListener component found on this object and
 * its descendants, passing on the state just entered. The listener list is rebuilt on each enable
 * before the base class evaluates state, so the first notification already reaches the listeners.
 * AddListener and RemoveListener adjust the list at runtime.
 */
using Unity.Linq;
using UnityEngine;
using AM.Extensions;
using Sirenix.Utilities;
using System.Collections.Generic;
using System;

public class DCLStaticNotifyingObject : DCLStaticObject
{
    private readonly IList<IDCLStateListener> listeners = new List<IDCLStateListener>();

    protected override void OnEnable()
    {
        GatherListeners();
        base.OnEnable();
    }

    public bool AddListener(IDCLStateListener listener)
    {
        if (listener == null || listeners.Contains(listener)) { return false; }
        listeners.Add(listener);
        return true;
    }

    public bool RemoveListener(IDCLStateListener listener)
    {
        return listener != null && listeners.Remove(listener);
    }

    private void GatherListeners()
    {
        // Clearing prevents duplicates when the object is re-enabled, but it also drops listeners
        // that were added through AddListener.
        listeners.Clear();
        foreach (var gameObject in gameObject.DescendantsAndSelf())
        {
            listeners.AddRange(gameObject.GetComponents<IDCLStateListener>());
        }
    }

    protected override void HandleUnload(DCLObjectState previousState)
    {
        NotifyListeners(DCLObjectState.Unloaded);
    }

    protected override void HandlePreload(DCLObjectState previousState)
    {
        NotifyListeners(DCLObjectState.Buffer);
    }

    protected override void HandleLoad(DCLObjectState previousState)
    {
        NotifyListeners(DCLObjectState.Loaded);
    }

    private void NotifyListeners(DCLObjectState state)
    {
        foreach (var listener in listeners)
        {
            // A listener that throws is logged against this object, and the remaining listeners
            // are still notified.
            try
            {
                listener?.SetState(state);
            }
            catch (Exception e)
            {
                Debug.LogException(e, gameObject);
            }
        }
    }
}
