/*
 * Moves an NPC between the points of interest of its current group by teleporting. A random other
 * point is picked, a "disappear" animation plays, and when it ends the NPC jumps to that point,
 * plays "appear" and then raises OnNavigationEnd. Animation completion arrives through the
 * AnimationEnd event, so each handler subscribes before waiting and reacts only to its own
 * animation name. If the animation component is missing or inactive, the jump happens at once.
 */
using System.Linq;
using AM.Extensions;
using MetaModel;
using UnityEngine;

public class NpcTeleportNavigation : NPCNavigationLogic
{
    private NPCAnimationLogic m_animationLogic;

    /// <summary>
    /// True from StartNavigation until the finish is raised; ResetNavigation uses it to decide
    /// whether listeners still need a finish signal.
    /// </summary>
    private bool m_duringNavigation;

    public void Awake()
    {
        m_animationLogic = GetComponentInChildren<NPCAnimationLogic>();
    }

    public override void Initialize(MetaNPC npc, NPCPoiData startPoi)
    {
        base.Initialize(npc, startPoi);
        m_animationLogic.FaceUpdateMode = m_currentPoiTarget.PossibleFaceOrientation;
    }

    public override bool StartNavigation()
    {
        m_duringNavigation = true;
        return this.LookForPoiTarget();
    }

    public override void ResetNavigation()
    {
        // Drops a pending disappear handler so an animation ending after the reset cannot move the
        // NPC again.
        m_animationLogic.AnimationEnd -= this.ChangePositionToTarget;
        m_currentPoiTarget = m_npc.CurrentPoiGroup.Pois[0];
        m_animationLogic.FaceUpdateMode = m_currentPoiTarget.PossibleFaceOrientation;
        transform.position = m_currentPoiTarget.Position;
        if (m_duringNavigation)
        {
            InvokeNavigationFinish();
        }
    }

    private bool LookForPoiTarget()
    {
        // Shuffling and taking the first entry that is not the current target picks a random
        // different point; a group with one point or none gives null, so navigation finishes at
        // once and returns false.
        NPCPoiData poiData = m_npc.CurrentPoiGroup?.Pois?.RandomShuffle()?.FirstOrDefault(x => x != m_currentPoiTarget);
        
        if (poiData != null && poiData != m_currentPoiTarget)
        {
            m_currentPoiTarget = poiData;
            StartDisappearAnimation();
            return true;
        }
        
        InvokeNavigationFinish();
        return false;
    }

    private void StartDisappearAnimation()
    {
        if (m_animationLogic != null && m_animationLogic.isActiveAndEnabled)
        {
            m_animationLogic.PlayAnimation("disappear");
            // AnimationEnd fires for any animation, so the handler checks the name before moving.
            m_animationLogic.AnimationEnd += this.ChangePositionToTarget;
        }
        else
        {
            this.ChangePositionToTarget("disappear");
        }
    }

    private void ChangePositionToTarget(string animationName)
    {
        if (animationName == "disappear")
        {
            m_animationLogic.AnimationEnd -= this.ChangePositionToTarget;
            transform.position = m_currentPoiTarget.Position;
            this.StartAppearingAnimation();
        }
    }

    private void StartAppearingAnimation()
    {
        m_animationLogic.FaceUpdateMode = m_currentPoiTarget.PossibleFaceOrientation;
        m_animationLogic.QueueAnimation("appear");
        m_animationLogic.AnimationEnd += this.InvokeNavigationFinish;
    }
        
    private void InvokeNavigationFinish(string animationName)
    {
        if (animationName == "appear")
        {
            InvokeNavigationFinish();
        }
    }

    private void InvokeNavigationFinish()
    {
        // Unsubscribing first keeps the appear handler from firing again on a later "appear";
        // removing a handler that was never added does nothing.
        m_animationLogic.AnimationEnd -= this.InvokeNavigationFinish;
        m_duringNavigation = false;
        OnNavigationEnd.Invoke();
    }
}
