/*
 * Plays Spine animations on this object's skeleton, looked up by inspector-configured aliases.
 */
using Spine.Unity;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(SkeletonAnimation))]
public class LootboxAnimationLogic : MonoBehaviour
{
    [Serializable]
    private class LootboxAnimation
    {
        /// <summary>
        /// Alias used by callers; matching ignores case.
        /// </summary>
        public string AnimationName;

        /// <summary>
        /// Actual Spine animation name, chosen from the skeleton in the inspector.
        /// </summary>
        [SpineAnimation]
        public string SpineAnimation;
    }

    [SerializeField] private List<LootboxAnimation> m_animations = new List<LootboxAnimation>();

    private SkeletonAnimation m_skeletonAnimation;

    private void Awake()
    {
        m_skeletonAnimation = GetComponent<SkeletonAnimation>();
    }

    /// <summary>
    /// An unknown alias only logs a message. The animation replaces whatever is on track 0.
    /// Exceptions from Spine are logged as warnings instead of propagating.
    /// </summary>
    public void PlayAnimation(string animationName, bool loop = true)
    {
        LootboxAnimation animation =
            m_animations.FirstOrDefault(t => t.AnimationName.Equals(animationName, StringComparison.OrdinalIgnoreCase));

        if (animation == null)
        {
            Debug.Log("not found anim " + animationName);
            return;
        }

        try
        {
            m_skeletonAnimation.AnimationState.SetAnimation(0, animation.SpineAnimation, loop);
        }
        catch (Exception ex)
        {
            Debug.LogWarning(ex.ToString());
        }
    }
}
