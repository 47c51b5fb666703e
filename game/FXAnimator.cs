/*
 * Plays a list of particle systems as one playable and reports when they finish. Play starts only
 * the systems that are not already playing and sets m_listening. Update then polls each frame and
 * raises AnimationComplete once none of them is playing. Stop raises the event itself and clears
 * m_listening, so polling does not raise it a second time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FXAnimator : MonoBehaviour, IPlayable
{
    [SerializeField]
    private List<ParticleSystem> m_fxList = new List<ParticleSystem>();

    private bool m_listening;

    /// <summary>
    /// Progress always reads 1, and setting it has no effect.
    /// </summary>
    public float Progress
    {
        get
        {
            return 1;
        }
        set
        {

        }
    }

    public event Action AnimationComplete;

    public void Play()
    {
        foreach (var fx in m_fxList)
        {
            if (fx != null && !fx.isPlaying)
            {
                fx.Play();
                m_listening = true;
            }
        }
    }

    public void Stop()
    {
        var stoppedAny = false;
        foreach (var fx in m_fxList)
        {
            if (fx != null)
            {
                fx.Stop();
                m_listening = false;
                stoppedAny = true;
            }
        }

        // Raised once per Stop, provided at least one non-null system was stopped.
        if (stoppedAny)
        {
            AnimationComplete?.Invoke();
        }
    }

    /// <summary>
    /// Returns true at the first non-null system that reports playing; null entries and an empty
    /// list give false.
    /// </summary>
    private bool IsAnyFxPlaying()
    {
        var anyFxPlaying = false;
        for (int i = 0; i < m_fxList.Count; i++)
        {
            if (m_fxList[i] != null && m_fxList[i].isPlaying)
            {
                anyFxPlaying = true;
                break;
            }
        }

        return anyFxPlaying;
    }

    private void Update()
    {
        // Polling runs only after Play has actually started at least one system.
        if (!m_listening) return;

        if (!IsAnyFxPlaying())
        {
            m_listening = false;
            AnimationComplete?.Invoke();
        }
    }

    public IEnumerator WaitForAnimationComplete()
    {
        while (IsAnyFxPlaying())
        {
            yield return null;
        }
    }
}
