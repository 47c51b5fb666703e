using AM;
using AM.ActionSystem;
using AM.ExtensionMethods;
using UnityEngine;
using UnityEngine.Playables;

/// <summary>
/// Behaviour is inherited from TimelineAnimator.
/// </summary>
public class NPCTimelineAnimator : TimelineAnimator
{
}
