/*
 * Passes animation event names on to subscribers through a subject that is created on the first
 * subscription request; names sent before that request are dropped.
 */
using UniRx;
using System;
using UnityEngine;

public class ObservableAnimationEvent : MonoBehaviour
{
    private Subject<string> m_animationEvent;

    public IObservable<string> AnimationEventAsObservable()
    {
        return m_animationEvent ?? (m_animationEvent = new Subject<string>());
    }

    public void InvokeAnimationEvent(string eventName)
    {
        m_animationEvent?.OnNext(eventName);
    }
}
