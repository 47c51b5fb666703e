using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class Timer : MonoBehaviour
{
    [SerializeField] private float m_time;
    [SerializeField] private float m_intervalVal;
    [SerializeField] private bool m_autostart;
    [SerializeField] private bool m_looped;
    [SerializeField] private bool m_forceResetTimer;

    public UnityEvent OnTimerStart;
    public UnityEvent OnTimerEnd;

    private Coroutine m_TimerCoroutine;

    public bool TimerWorking => m_TimerCoroutine != null;
    
    private void OnEnable()
    {
        if (m_autostart)
        {
            StartTimer();
        }
    }

    public void StartTimer()
    {
        // With m_forceResetTimer a new run starts without stopping the old one, so both can reach
        // OnTimerEnd.
        if (m_TimerCoroutine == null || m_forceResetTimer)
        {
            m_TimerCoroutine = StartCoroutine(TimerWork());
        }
    }

    public void StopTimer()
    {
        if (m_TimerCoroutine != null)
        {
            StopCoroutine(m_TimerCoroutine);
            // Stopping still raises OnTimerEnd and, when looped, starts again at once.
            OnTimerWorkFinished();
        }
    }

    private IEnumerator TimerWork()
    {
        OnTimerStart.Invoke();

        yield return new WaitForSeconds(UnityEngine.Random.Range(m_time - m_intervalVal, m_time + m_intervalVal));

        OnTimerWorkFinished();
    }

    private void OnTimerWorkFinished()
    {
        // Cleared before the event so a listener calling StartTimer starts a fresh run.
        m_TimerCoroutine = null;
        
        OnTimerEnd.Invoke();

        if (m_looped)
        {
            StartTimer();
        }
    }
}
