/*
 * An animator type that adds nothing to SpineAnimator.
 */
using Spine;
using Spine.Unity.AnimationTools;
using UnityEngine;
using AnimationState = Spine.AnimationState;

public class NPCSpineAnimator : SpineAnimator
{
}
