/*
 * Extends the stage view with a reward sequence. PrepareRewardSequence sets m_showPrevState and
 * refreshes. Each following PlayRewardSequence call advances m_rewardToClaimIndex, activates the
 * matching stage object and plays its timeline. It returns that timeline's duration in seconds.
 */
using UnityEngine;
using UnityEngine.Playables;
using Sirenix.OdinInspector;

using Utils;

using MetaModel;

public class MetaTLEAnimateStagesView : MetaTLEStagesView
{
    [BoxGroup("Reward sequence"), SerializeField] PlayableDirector[] m_timelines;

    public void PrepareRewardSequence()
    {
        m_showPrevState = true;
        Refresh();
    }

    public float PlayRewardSequence()
    {
        // With fewer than three timelines nothing plays, the index is not advanced and 0 is
        // returned.
        if(m_timelines.Length < 3)
            return 0;

        m_rewardToClaimIndex++;

        switch(m_rewardToClaimIndex)
        {
            case 1:
            {
                m_stage1.SetActive(true);
                m_timelines[0].Play();
                return (float)m_timelines[0].duration; 
            }
            case 2:
            {
                m_stage2.SetActive(true);
                m_timelines[1].Play();
                return (float)m_timelines[1].duration;
            }
            case 3:
            {
                m_stage3.SetActive(true);
                m_timelines[2].Play();
                return (float)m_timelines[2].duration;
            }
        }


        // Any index outside 1 to 3 after the increment, such as a fourth call, logs a warning and
        // returns 0 without playing anything.
        Debug.LogWarning($"Invalid reward index: {m_rewardToClaimIndex}");
        return 0;
    }
}
