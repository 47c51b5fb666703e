/*
 * Wraps a PlayableDirector as a playable with progress, completion and a coroutine to wait on.
 * Play starts and evaluates the director and sets m_listening. Update raises AnimationComplete
 * once the director is no longer playing. Stop clears m_listening before raising the event, so the
 * event is raised only once. Reset, which the editor calls when the component is reset, picks the
 * first director on this object or any descendant.
 */
using System.Collections;
using System.Linq;
using Unity.Linq;
using UnityEngine;
using UnityEngine.Playables;

public class TimelineAnimator : MonoBehaviour, IPlayable
{
    [SerializeField]
    private PlayableDirector m_playableDirector;

    private bool m_listening;

    public event System.Action AnimationComplete;

    /// <summary>
    /// Progress is time divided by duration; 1 second into a 4-second timeline reads 0.25. The
    /// setter needs a director to be assigned and evaluates right away, so the new time shows
    /// without waiting a frame.
    /// </summary>
    public float Progress
    {
        get
        {
            if(m_playableDirector != null)
            {
                return (float)(m_playableDirector.time / m_playableDirector.duration);
            }
            return 0;
        }
        set
        {
            m_playableDirector.time = m_playableDirector.duration * value;
            m_playableDirector.Evaluate();
        }
    }

    public void Play()
    {
        if (m_playableDirector == null)
        {
            return;
        }

        m_playableDirector.Play();
        // Evaluating right after Play applies the first frame immediately rather than on the next
        // update.
        m_playableDirector.Evaluate();
        m_listening = true;
    }

    public void Stop()
    {
        if (m_playableDirector == null)
        {
            return;
        }

        m_playableDirector.Stop();

        m_listening = false;
        AnimationComplete?.Invoke();
    }

    private void Update()
    {
        if(m_listening && m_playableDirector != null)
        {
            if (m_playableDirector.state != PlayState.Playing)
            {
                m_listening = false;
                AnimationComplete?.Invoke();
            }
        }
    }

    public IEnumerator WaitForAnimationComplete()
    {
        if(m_playableDirector != null)
        {
            // With Hold wrap mode the wait ends when time reaches the duration. With any other
            // mode it lasts while the state is Playing or Delayed.
            if(m_playableDirector.extrapolationMode == DirectorWrapMode.Hold)
            {
                while (m_playableDirector.time < m_playableDirector.duration)
                {
                    yield return null;
                }
            }
            else
            {
                while (m_playableDirector.state == PlayState.Playing || m_playableDirector.state == PlayState.Delayed)
                {
                    yield return null;
                }
            }
        }
    }

    public void Reset()
    {
        m_playableDirector = gameObject.DescendantsAndSelf().OfComponent<PlayableDirector>().FirstOrDefault();
    }
}
