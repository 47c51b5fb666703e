/*
 * Plays a fixed sequence of Spine crack animations on the attached SkeletonAnimation, one per
 * PlayCrackAnim call, then plays a final animation. Start caches the animation state and
 * subscribes to completion events, so crack calls made before Start return null. Each call
 * advances a shared crack index. When the last crack animation completes, the completion handler
 * starts the final animation on its own track.
 */
using Spine.Unity;
using UnityEngine;

[RequireComponent(typeof(SkeletonAnimation))]
public class DragonEggData : MonoBehaviour
{
    [SerializeField]
    [SpineAnimation("", "", true)]
    string[] m_crackAnimations;
    [SerializeField]
    int m_crackAnimTrackIndex;

    [SerializeField]
    [SpineAnimation("", "", true)]
    string m_finalAnimation;
    [SerializeField]
    int m_finalAnimTrackIndex = 1;


    int m_crackIndex = 0;

    SkeletonAnimation m_skeletonAnimation;
    Spine.AnimationState m_spineAnimationState;

    void Start()
    {
        m_skeletonAnimation = GetComponent<SkeletonAnimation>();
        if (m_skeletonAnimation != null)
        {
            m_spineAnimationState = m_skeletonAnimation.AnimationState;
            m_skeletonAnimation.state.Complete += AnimationCompleted;
        }
    }

    /// <summary>
    /// Returns the index of the crack just started (0 for the first) or null when nothing played;
    /// the index advances only after SetAnimation succeeds, so a failed call can be retried with
    /// the same crack.
    /// </summary>
    public int? PlayCrackAnim()
    {
        if (m_spineAnimationState == null || m_crackIndex >= m_crackAnimations.Length)
        {
            return null;
        }
        try
        {
            m_spineAnimationState.SetAnimation(m_crackAnimTrackIndex, m_crackAnimations[m_crackIndex], false);
            m_crackIndex++;
        }
        catch (System.Exception e)
        {
            Debug.LogWarning(e.ToString());
            return null;
        }
        return m_crackIndex - 1;
    }

    public bool LastCrackAnimPlayed()
    {
        return m_crackIndex >= m_crackAnimations.Length;
    }

    public void PlayTapNoHatchAnimation()
    {
    }

    private void AnimationCompleted(Spine.TrackEntry entry)
    {
        if (m_finalAnimation != null && entry.Animation.Name == m_crackAnimations[m_crackAnimations.Length-1])
        {
            m_spineAnimationState.SetAnimation(m_finalAnimTrackIndex, m_finalAnimation, false);
        }
    }
}
