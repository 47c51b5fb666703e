/*
 * Plays a decoration's timeline animations on the map and marks a building decoration as finished.
 * A building decoration with no animators finishes at once. Otherwise it finishes after a delay
 * once every animator has reported completion, or when a trigger calls OnTriggerFinish. When
 * waitForTriggerToFinish is set, only the trigger path can finish the building.
 */
using System.Collections;
using MetaModel;
using UnityEngine;

public class DecorationInstanceMapController : MonoBehaviour
{
    private MetaDecoration m_metaDecoration;

    private NPCTimelineAnimator[] m_timelineAnimators;

    /// <summary>
    /// Counts completion callbacks and is compared against the number of animators.
    /// </summary>
    private int finishedAnimations = 0;

    private bool allowFinish;

    private float finishDelay;

    public void Init(MetaDecoration model, bool waitForTriggerToFinish, float finishDelay)
    {
	    m_metaDecoration = model;

	    m_timelineAnimators = GetComponentsInChildren<NPCTimelineAnimator>();

	    // Must be set before StartAllAnimations, which subscribes to completion only while
	    // allowFinish is true.
	    allowFinish = !waitForTriggerToFinish;

	    this.finishDelay = finishDelay;

	    if (m_timelineAnimators != null)
		    StartAllAnimations();

	    // Finishing immediately applies only when not waiting for a trigger and there is nothing
	    // to animate.
	    if (m_metaDecoration.DecorationState == MetaDecoration.State.Building && !waitForTriggerToFinish)
		    if (m_timelineAnimators == null || m_timelineAnimators.Length == 0)
			    m_metaDecoration.FinishBuilding();
    }

    /// <summary>
    /// Starts the delayed finish without checking how many animations have completed.
    /// </summary>
    public void OnTriggerFinish()
    {
	    allowFinish = true;
	    StartCoroutine(FinishAfterDelay());
    }

    private void HandleBuildingAnimationComplete()
    {
	    finishedAnimations++;

	    // After the last animator completes, the delayed finish starts and all handlers are
	    // removed, so the count stops growing.
	    if (finishedAnimations >= m_timelineAnimators.Length && allowFinish)
	    {
		    StartCoroutine(FinishAfterDelay());

		    if (m_timelineAnimators != null)
		    {
			    foreach (var t in m_timelineAnimators)
			    {
				    t.AnimationComplete -= HandleBuildingAnimationComplete;
			    }
		    }
	    } 
    }
    
    private void StartAllAnimations()
    {
	    foreach (var t in m_timelineAnimators)
	    {
		    t.Play();

		    if (m_metaDecoration.DecorationState == MetaDecoration.State.Building && allowFinish)
		        t.AnimationComplete += HandleBuildingAnimationComplete;
	    }
    }

    private IEnumerator FinishAfterDelay()
    {
	    yield return new WaitForSeconds(finishDelay);
	    
	    m_metaDecoration.FinishBuilding();
    }
}
