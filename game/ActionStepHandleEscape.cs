/*
 * Action step that starts listening for the Escape key on every frame. The first press starts the
 * configured sequence. Listening stops after that press or once the cancelling step completes,
 * whichever happens first.
 */
using System;
using System.Collections;
using AM;
using AM.ActionSystem;
using UniRx;
using UniRx.Async;
using UnityEngine;

public class ActionStepHandleEscape : ActionStep
{
    [SerializeField]
    private ActionSequence m_sequenceToPerform;
    [SerializeField]
    private ActionStep m_cancellingStep;

    private IDisposable m_clickStream;

    /// <summary>
    /// The step itself ends at once; the key subscription and the wait on the cancelling step keep
    /// running outside it.
    /// </summary>
    protected override IEnumerator OnRun()
    {
        m_clickStream = Observable.EveryUpdate()
            .Where(_ => Input.GetKeyDown(KeyCode.Escape))
            .Subscribe(_ =>
            {
                HandleEscape();
            });
        
        MainThreadDispatcher.StartUpdateMicroCoroutine(WaitForCancellingStep());
        yield break;
    }

    private IEnumerator WaitForCancellingStep()
    {
        while (!m_cancellingStep.IsCompleted)
        {
            yield return null;
        }
        m_clickStream?.Dispose();
    }

    private void HandleEscape()
    {
        ActionManager.Instance.CallAction(m_sequenceToPerform);
        // Disposing the subscription here means the sequence starts at most once per run.
        m_clickStream?.Dispose();
    }
}
