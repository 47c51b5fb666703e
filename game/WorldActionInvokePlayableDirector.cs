/*
 * Action that plays the configured PlayableDirector, rebuilding its graph before playing when
 * m_replay is set.
 */
using UnityEngine;
using UnityEngine.Playables;

public class WorldActionInvokePlayableDirector : WorldActionBase
{
    [SerializeField] private PlayableDirector m_playableDirector;
    [SerializeField] private bool m_replay = true;

    protected override void ExecuteAction()
    {
        if (m_replay)
        {
            // The graph is built fresh before Play is called.
            m_playableDirector.RebuildGraph();
        }
     
        m_playableDirector.Play();
    }
}
