/*
 * An animator type that adds nothing to TimelineAnimator.
 */
using AM;
using AM.ActionSystem;
using UnityEngine;
using UnityEngine.Playables;

public class NPCTimelineAnimator : TimelineAnimator
{
}
