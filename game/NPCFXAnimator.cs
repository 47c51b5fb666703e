/*
 * Plays a list of particle systems and raises AnimationComplete when they count as done. Play
 * starts each idle system and sets a listening flag that Update checks. Without the blocking flag,
 * completion fires on the next Update; with it, completion waits until no system is still playing.
 * Stop stops the systems and raises the event once per non-null entry. Progress always reads 1 and
 * ignores writes.
 */
using System.Collections.Generic;
using UnityEngine;

public class NPCFXAnimator : MonoBehaviour
{
    public float Progress { get { return 1; } set { } }

    public event System.Action AnimationComplete;

    [SerializeField]
    List<ParticleSystem> m_fxList = new List<ParticleSystem>();

    [SerializeField]
    bool isBlockingAnimationForDecorations;

    bool m_listening;

    public void Play()
    {
        foreach (ParticleSystem particle in m_fxList)
        {
            if (particle != null)
            {
                if (!particle.isPlaying)
                {
                    particle.Play();
                    // Listening starts only if some system was idle, so calling Play while all are
                    // already running raises no completion.
                    m_listening = true;
                }
            }
        }
    }

    public void Stop()
    {
        foreach (ParticleSystem particle in m_fxList)
        {
            if (particle != null)
            {
                particle.Stop();
                m_listening = false;
                if (AnimationComplete != null)
                {
                    AnimationComplete();
                }
            }
        }
    }

    bool IsAnyFxPlaying()
    {
        bool isPlaying = false;

        for (int i = 0; i < m_fxList.Count; i++)
        {
            if (m_fxList[i] != null && m_fxList[i].isPlaying)
            {
                isPlaying = true;
                break;
            }
        }
        return isPlaying;
    }

    void Update()
    {
        if (!m_listening)
        {
            return;
        }

        if (!isBlockingAnimationForDecorations)
        {
            m_listening = false;
            if (AnimationComplete != null)
            {
                AnimationComplete();
            }
            return;
        }

        if (!IsAnyFxPlaying())
        {
            m_listening = false;
            if (AnimationComplete != null)
            {
                AnimationComplete();
            }
        }
    }

    public System.Collections.IEnumerator WaitForAnimationComplete()
    {
        // Without the blocking flag the coroutine ends at once.
        if (isBlockingAnimationForDecorations)
        {
            while (IsAnyFxPlaying())
            {
                yield return null;
            }
        }
    }
}
