/*
 * Base class for scene objects that stream in and out with camera visibility. Each instance
 * re-evaluates its state whenever the camera moves or it is enabled. It picks a forced state if
 * one is set, otherwise Loaded inside the view, Buffer inside the buffer zone, or Unloaded
 * elsewhere. Subclasses supply the bounds and react to each change through the three Handle
 * methods, which receive the state being left.
 */
using System;
using System.Collections;
using UniRx;
using UnityEngine;

public abstract class DCLObject : MonoBehaviour
{
    private IDisposable sub;

    private DCLObjectState m_state;
    private DCLObjectState? m_forcedState;
 
    public DCLObjectState State
    {
        get { return m_state; }
        private set { m_state = value; }
    }

    public DCLObjectState? ForcedState
    {
        get
        {
            return m_forcedState;
        }
        // Only a real change triggers re-evaluation; setting null hands control back to the camera
        // tests.
        set
        {
            var oldForcedState = m_forcedState;
            m_forcedState = value;
            if (oldForcedState != m_forcedState)
            {
                UpdateState();
            }
        }
    }

    private IEnumerator Start()
    {
        // Calls from OnEnable return early until the camera is initialised, so the call after this
        // wait does the first real evaluation.
        yield return DCLCamera.WaitUntilInitialized();
        sub = DCLCamera.Instance.OnCameraMoved.Subscribe(_ => UpdateState());
        UpdateState();
    }

    protected virtual void OnEnable()
    {
        UpdateState();
    }

    protected void UpdateState()
    {
        if (!enabled || !DCLCamera.Initialized) return;

        var cam = DCLCamera.Instance;
        var oldState = State;
        var newState = State;
        var bounds = GetBounds();

        if (m_forcedState.HasValue)
        {
            newState = m_forcedState.Value;
        }
        else if (cam.Intersects(bounds))
        {
            newState = DCLObjectState.Loaded;
        }
        else if (cam.IntersectsBuffer(bounds))
        {
            newState = DCLObjectState.Buffer;
        }
        else
        {
            newState = DCLObjectState.Unloaded;
        }

        // An unload is postponed, with State left unchanged, while a quest is Working or a window
        // is open. The next camera move or enable retries it.
        if (newState == oldState) { return; }
        if (newState == DCLObjectState.Unloaded)
        {
            if (DCLCamera.HasWorkingQuests || DCLCamera.HasWindowsOpen) { return; }
        }

        // State is assigned before the handler runs, so handlers see the new state. Forcing
        // Undefined throws here after State has already changed.
        State = newState;
        switch (State)
        {
            case DCLObjectState.Loaded:
                HandleLoad(oldState);
                break;
            case DCLObjectState.Buffer:
                HandlePreload(oldState);
                break;
            case DCLObjectState.Unloaded:
                HandleUnload(oldState);
                break;
            case DCLObjectState.Undefined:
                throw new InvalidOperationException("Can not set state to undefined!");
            default:
                throw new ArgumentOutOfRangeException("State");
        }
    }

    private void OnDestroy()
    {
        // sub is still null if the object is destroyed before the camera finished initialising.
        sub?.Dispose();
    }

    protected abstract void HandleUnload(DCLObjectState previousState);

    protected abstract void HandlePreload(DCLObjectState previousState);

    protected abstract void HandleLoad(DCLObjectState previousState);

    public abstract Bounds GetBounds();
}
