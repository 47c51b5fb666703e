/*
 * Runs in edit mode too. Each frame it sets the director's time to the slider fraction of its
 * duration and evaluates it, so 0.5 on a 4-second timeline shows the 2-second frame.
 */
using UnityEngine;
using UnityEngine.Playables;

[RequireComponent(typeof(PlayableDirector))]
[ExecuteInEditMode]
public class PlayablePreview : MonoBehaviour
{
    [SerializeField]
    [Range(0,1.0f)]
    private float m_progress = 1.0f;

    private PlayableDirector m_playableDirector;

    private void Update()
    {
        if(m_playableDirector == null)
        {
            m_playableDirector = GetComponent<PlayableDirector>();
        }
        m_playableDirector.time = m_progress * m_playableDirector.duration;
        m_playableDirector.Evaluate();
    }
}
