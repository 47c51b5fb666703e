/*
 * Runs a coroutine that raises OnTimerStart, waits a random time within m_intervalVal of m_time,
 * then raises OnTimerEnd and starts again when looped. m_TimerCoroutine doubles as the running
 * flag, and OnEnable starts the timer when m_autostart is set.
 */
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

    /// <summary>
    /// A call while a run is active is ignored unless m_forceResetTimer is set; a forced restart
    /// raises OnTimerStart again but no OnTimerEnd for the dropped run.
    /// </summary>
    public void StartTimer()
    {
        // With m_forceResetTimer the old run is stopped and a new run starts in its place.
        if (m_TimerCoroutine == null || m_forceResetTimer)
        {
            if (m_TimerCoroutine != null)
            {
                StopCoroutine(m_TimerCoroutine);
            }
            m_TimerCoroutine = StartCoroutine(TimerWork());
        }
    }

    public void StopTimer()
    {
        if (m_TimerCoroutine != null)
        {
            StopCoroutine(m_TimerCoroutine);
            // Stopping still raises OnTimerEnd, but does not start again.
            m_TimerCoroutine = null;
            OnTimerEnd.Invoke();
        }
    }

    private IEnumerator TimerWork()
    {
        OnTimerStart.Invoke();

        // Random.Range with floats includes both ends: m_time 5 and m_intervalVal 1 wait between 4
        // and 6 seconds.
        yield return new WaitForSeconds(UnityEngine.Random.Range(m_time - m_intervalVal, m_time + m_intervalVal));

        OnTimerWorkFinished();
    }

    private void OnTimerWorkFinished()
    {
        // Cleared before the event so listeners and the looping StartTimer see no active run and
        // can start a new one.
        m_TimerCoroutine = null;
        
        OnTimerEnd.Invoke();

        if (m_looped)
        {
            StartTimer();
        }
    }
}
