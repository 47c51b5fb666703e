/*
 * Plays one randomly chosen child particle system after each random delay, over and over. Each
 * cycle runs a fresh coroutine that, unless a stop was requested, starts the next cycle. A stop
 * request takes effect only after the current delay and play finish.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ParticleInvoker : MonoBehaviour
{
    [SerializeField]
    private bool m_autostart = true;
    [SerializeField]
    private float m_minRandomTime;
    [SerializeField]
    private float m_maxRandomTime;

    private ParticleSystem[] m_particleSystems;
    private bool m_requestStop;    


    void Awake()
    {
        // Passing true also collects particle systems on inactive children.
        m_particleSystems = GetComponentsInChildren<ParticleSystem>(true);

        if (m_autostart)
            StartParticleInvoker();
    }

    public void StartParticleInvoker()
    {
        m_requestStop = false;
        StartCoroutine(ParticleInvokerCourutine());
    }

    public void StopParticleInvoker()
    {
        m_requestStop = true;
    }

    private IEnumerator ParticleInvokerCourutine()
    {
        yield return new WaitForSeconds(UnityEngine.Random.Range(m_minRandomTime, m_maxRandomTime));

        if (m_particleSystems.Length > 0)
        {
            // The int overload of Random.Range excludes its maximum, so the index always falls
            // within the array.
            int i = UnityEngine.Random.Range(0, m_particleSystems.Length);
            m_particleSystems[i].Play();
        }
        if (!m_requestStop)
            StartParticleInvoker();
    }
}
