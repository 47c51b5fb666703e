/*
 * Fires an Animator trigger and lets the caller await a named animation event, which the Animator
 * reports through OnAnimationEvent. Only one wait can be pending at a time: the waited event name
 * is held in m_waitingEventName, and clearing it ends the wait. A positive timeout turns a missing
 * event into a logged false result instead of an endless wait.
 */
using System;
using UniRx.Async;
using UnityEngine;

/// <summary>
/// Class responsible for waiting for certain animations to finish. Send particular event name and it will notify caller when animation ended
/// </summary>
[RequireComponent(typeof(Animator))]
public class TriggerAnimationController : MonoBehaviour
{
    private Animator m_animator;
    /// <summary>
    /// A non-empty value means a PlayTriggerAnimation call is still waiting; OnAnimationEvent or a
    /// timeout sets it back to null.
    /// </summary>
    public string m_waitingEventName;

    public Animator Animator => m_animator;

    public bool Waiting => !string.IsNullOrEmpty(m_waitingEventName);

    private void Awake()
    {
        // Uses the Animator already set if there is one, and otherwise the one that
        // RequireComponent ensures exists.
        if (m_animator == null)
        {
            m_animator = GetComponent<Animator>();
        }
    }

    public async UniTask<bool> PlayTriggerAnimation(string triggerName, string finishEventName = null,
        float timeout = 0)
    {
        if (string.IsNullOrWhiteSpace(triggerName))
        {
            throw new ArgumentNullException(nameof(triggerName));
        }

        // A second call while one is pending throws, so callers must await the first call or let
        // it time out.
        if (Waiting)
        {
            throw new InvalidOperationException(
                "Can not start new animation while waiting for another one to finish! Waiting for event name: " +
                m_waitingEventName);
        }

        m_animator.SetTrigger(triggerName);

        // Without a finish event nothing is awaited: Waiting stays false, the wait below finishes
        // at once and the method returns true.
        if (!string.IsNullOrWhiteSpace(finishEventName))
        {
            m_waitingEventName = finishEventName;
        }

        // Checks the waiting name once per frame until the animation event clears it.
        var task = UniTask.WaitUntil(() => { return Waiting == false; });

        if (timeout > 0)
        {
            // TimeoutWithoutException gives true when the timeout elapses first; for example, with
            // a 2 second timeout and no event, the name is logged, cleared and false is returned
            // after about 2 seconds.
            if (await task.TimeoutWithoutException(TimeSpan.FromSeconds(timeout)))
            {
                Debug.LogError("Timeout for TriggerAnimationController. Waiting for event: " + m_waitingEventName,
                    gameObject);
                m_waitingEventName = null;
                return false;
            }
        }
        else
        {
            // With a timeout of zero or less, the wait has no limit and lasts until the event
            // arrives.
            await task;
        }

        return true;
    }

    public void OnAnimationEvent(string eventName)
    {
        // Events that arrive while nothing is waited for are ignored.
        if (eventName == null || String.IsNullOrEmpty(m_waitingEventName))
        {
            return;
        }

        // The match ignores case, so an event called "END" finishes a wait for "end".
        if (eventName.Equals(m_waitingEventName, StringComparison.OrdinalIgnoreCase))
        {
            m_waitingEventName = null;
        }
    }
}
