/*
 * Plays one named Spine animation, once and not looped, on track 0 of a SkeletonAnimation on the
 * same object, and exposes its progress and completion. Start caches the animation state and
 * forwards every Complete event from the Spine state to AnimationComplete. Play and Stop therefore
 * do nothing until Start has run and found the component.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;

public class SpineAnimator : MonoBehaviour, IPlayable
{
    [SpineAnimation]
    public string Animation;

    private SkeletonAnimation m_skeletonAnimation;
    private Spine.AnimationState m_spineAnimationState;
    private Spine.TrackEntry m_animation;

    /// <summary>
    /// Progress is track time divided by the animation length; a track time of 0.6 on a 0-to-1.2
    /// animation gives 0.5. The setter maps a 0–1 value back to a time that counts from
    /// AnimationStart. With no current entry the getter returns 0 and the setter does nothing.
    /// </summary>
    public float Progress
    {
        get
        {
            if (m_animation != null)
            {
                return m_animation.TrackTime / (m_animation.AnimationEnd - m_animation.AnimationStart);
            }
            return 0;
        }
        set
        {
            if (m_animation != null)
            {
                m_animation.TrackTime = m_animation.AnimationStart + (m_animation.AnimationEnd - m_animation.AnimationStart) * value;
            }
        }
    }

    public event Action AnimationComplete;

    private void Start()
    {
        m_skeletonAnimation = GetComponent<SkeletonAnimation>();
        if(m_skeletonAnimation != null)
        {
            m_spineAnimationState = m_skeletonAnimation.AnimationState;

            // The handler fires for a completed entry on any track, not only for the one Play set.
            m_skeletonAnimation.state.Complete += entry =>
            {
                AnimationComplete?.Invoke();
            };
        }
    }

    public void Play()
    {
        if (m_spineAnimationState == null)
        {
            return;
        }

        // Clearing every track first leaves the new entry as the only animation playing.
        m_spineAnimationState.ClearTracks();

        m_animation = m_spineAnimationState.SetAnimation(0, Animation, false);
    }

    public void Stop()
    {
        if(m_spineAnimationState == null)
        {
            return;
        }

        m_spineAnimationState.ClearTracks();

        // Dropping the entry makes Progress read 0 and ends any running WaitForAnimationComplete
        // loop.
        m_animation = null;
    }

    public IEnumerator WaitForAnimationComplete()
    {
        if (m_spineAnimationState != null)
        {
            // Waits while the entry started by Play is on track 0 and not yet complete.
            while (m_animation != null && m_spineAnimationState.GetCurrent(0) == m_animation && !m_animation.IsComplete)
            {
                yield return null;
            }
        }
    }
}
