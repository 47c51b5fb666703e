/*
 * Clears the ParticleSystem on the same GameObject when the component is enabled and/or disabled,
 * depending on inspector flags, and restarts the system if it was playing. The ParticleSystem is
 * looked up lazily and cached. The reset then runs either at once or one frame later through a
 * UniRx next-frame subscription.
 */
using UnityEngine;
using UniRx;

/// <summary>
/// Resets the particle system when the object is enabled/disabled.
/// </summary>
public class ResetParticleSystem : MonoBehaviour
{
    [SerializeField]
    private bool m_onDisable;
    [SerializeField]
    private bool m_onEnable = true;
    [SerializeField, Tooltip("Delay reset by one frame")]
    private bool m_delayed;
    [SerializeField]
    private bool m_withChildren = true;
    private ParticleSystem m_particleSystem;

    private void OnDisable()
    {
        if (m_onDisable)
        {
            TryToResetParticleSystem();
        }
    }

    private void OnEnable()
    {
        if (m_onEnable)
        {
            TryToResetParticleSystem();
        }
    }        

    private void TryToResetParticleSystem()
    {
        if (!m_particleSystem)
        {
            // Cached after the first successful lookup, so later toggles skip GetComponent.
            m_particleSystem = GetComponent<ParticleSystem>();
        }

        if (!m_particleSystem)
        {
            Debug.LogError($"No ParticleSystem to reset. Please check if this script is on a GameObject with a ParticleSystem component. GameObject: {gameObject.name}", gameObject);
            return;
        }

        if (m_delayed)
        {
            // Reset runs on the next frame, and by then the object may have been destroyed, which
            // is why Reset checks the reference again.
            Observable.NextFrame().Subscribe( _ =>
            {
                Reset();
            });
        }
        else
        {
            Reset();
        }
    }

    private void Reset()
    {
        if (m_particleSystem)
        {
            m_particleSystem.Clear(m_withChildren);
            // Only a system that was already playing is restarted; a stopped one stays stopped
            // after being cleared.
            if (m_particleSystem.isPlaying)
            {
                m_particleSystem.Stop(m_withChildren);
                m_particleSystem.Play(m_withChildren);
            }
        }
    }
}
