/*
 * An animator type that adds nothing to TweenAnimator.
 */
using DG.Tweening;
using UnityEngine;

public class NPCTweenAnimator : TweenAnimator
{
}
