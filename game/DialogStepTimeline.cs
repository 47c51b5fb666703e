/*
 * Plays a conversation step as a Timeline cutscene. Play activates the director's object, rewinds
 * it to zero, starts it and waits for whichever is longer, the step's wait time or the timeline
 * duration. Skip fast-forwards a running graph to its end before the base skip runs.
 */
using UnityEngine;
using UnityEngine.Playables;
using System.Collections;

public class DialogStepTimeline : DialogStepConversation
{
    private PlayableDirector Timeline => m_stepData.m_timeline;

    /// <summary>
    /// Dialog step in form of short cutscene using Timeline.
    /// </summary>
    public DialogStepTimeline(ConversationStep conversation) : base(conversation) { }


    public override IEnumerator Play()
    {
        if (!Timeline.gameObject.activeSelf)
            Timeline.gameObject.SetActive(true);

        Timeline.time = 0;
        Timeline.Play();
        yield return WaitForSecondsOrSkip(GetWaitTime());
    }

    /// <summary>
    /// Quick forwards timeline to the end.
    /// </summary>
    public override void Skip()
    {
        if (IsPlaying())
        {
            var updateMode = Timeline.timeUpdateMode; // storing
            Timeline.timeUpdateMode = DirectorUpdateMode.Manual;
            // Evaluates the graph under manual update in 1/60 s chunks until the remaining time
            // drops below zero. For example, a duration of 1 at time 0.5 gives about 31
            // evaluations. The stored update mode is put back afterwards.
            for (var timeLeft = (float)Timeline.duration - (float)Timeline.time; timeLeft >= 0f; timeLeft -= (1f / 60f) )
                Timeline.playableGraph.Evaluate(1f / 60f); // evaluate graph with chunks
            Timeline.timeUpdateMode = updateMode; // restoring
        }
        base.Skip();
    }

    private bool IsPlaying()
    {
        if (Timeline != null)
        {
            if (Timeline.playableGraph.IsValid())
            {
                return Timeline.playableGraph.IsPlaying();
            }
        }
        return false;
    }

    private float GetWaitTime()
    {
        return Mathf.Max(m_stepData.waitTime, (float)Timeline.duration);
    }
}
