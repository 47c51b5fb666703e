/*
 * Walks an NPC on the NavMesh to a randomly chosen point of interest in its current group.
 * StartNavigation picks a target and sets the agent's destination. Update then polls every frame
 * while walking, turning the NPC to face along its horizontal velocity until the path counts as
 * complete. The agent is then stopped, the target's facing mode restored and OnNavigationEnd
 * raised. Targets are snapped to the nearest NavMesh point before use, and PauseNavigation and
 * ResumeNavigation act only while a walk is running.
 */
using System.Linq;
using AM.Extensions;
using MetaModel;
using UnityEngine;
using UnityEngine.AI;

public class NpcWalkingNavigation : NPCNavigationLogic
{
    private NPCAnimationLogic m_animationLogic;

    private NavMeshAgent m_navMeshAgent;

    private bool m_duringWalk;

    /// <summary>
    /// Group the current target came from; when the NPC's group changes, the old target is dropped
    /// so any point of the new group can be chosen.
    /// </summary>
    private NPCPoiGroupData m_lastUsedPoiGroup;

    public void Awake()
    {
        m_animationLogic = GetComponent<NPCAnimationLogic>();
        m_navMeshAgent = GetComponentInParent<NavMeshAgent>();
        // The agent only moves the transform; facing is set through RefreshFaceOrientation from
        // the agent's x velocity.
        m_navMeshAgent.updateRotation = false;
        m_navMeshAgent.updateUpAxis = false;
    }

    public override bool StartNavigation()
    {
        return this.LookForPoiTarget();
    }

    public override void ResetNavigation()
    {
        m_lastUsedPoiGroup = m_npc.CurrentPoiGroup;
        m_currentPoiTarget = m_npc.CurrentPoiGroup.Pois[0];
        // Warp places the agent at the group's first point without walking there.
        m_navMeshAgent.Warp(PrepareClosestNavmeshPosition(m_currentPoiTarget.Position));
                              
        m_animationLogic.RefreshFaceOrientation(m_navMeshAgent.velocity.x);
        
        // Listeners are notified only if a walk was interrupted by this reset.
        if(m_duringWalk)
            FinishNavigation();
    }

    private bool LookForPoiTarget()
    {
        if (m_lastUsedPoiGroup != m_npc.CurrentPoiGroup)
        {
            m_currentPoiTarget = null;
        }
        
        // With a one-point group whose point is already the target, this gives null and navigation
        // ends without walking.
        var poiData = m_npc.CurrentPoiGroup.Pois.RandomShuffle().FirstOrDefault(x => x != m_currentPoiTarget);

        if (poiData != null && poiData != m_currentPoiTarget  && m_navMeshAgent != null)
        {
            m_currentPoiTarget = poiData;
            m_lastUsedPoiGroup = m_npc.CurrentPoiGroup;
            this.StartWalking();
            return true;
        }
        
        this.FinishNavigation();
        return false;
    }

    private void StartWalking()
    {
        // Both lets facing follow movement in either direction; FinishNavigation restores the
        // target's own mode.
        m_animationLogic.FaceUpdateMode = PossibleFaceOrientationType.Both;
        m_navMeshAgent.SetDestination(PrepareClosestNavmeshPosition(m_currentPoiTarget.Position));
        m_navMeshAgent.isStopped = false;
        m_duringWalk = true;
        
        m_animationLogic.PlayAnimation("walk", true);
    }

    public void Update()
    {
        if (m_duringWalk)
        {
            this.HandleWalking();
        }
    }

    private void HandleWalking()
    {
        if (this.IsPathComplete())
        {
            this.FinishNavigation();
        }
        else
        {
            m_animationLogic.RefreshFaceOrientation(m_navMeshAgent.velocity.x);
        }
    }

    private bool IsPathComplete()
    {
        // While the agent is paused or still computing a path, the walk never counts as finished.
        if (m_navMeshAgent.isStopped|| m_navMeshAgent.pathPending)
        {
            return false;
        }
        
        // Distance is measured in the XZ plane and its square is compared: 0.03 means within about
        // 0.17 units. Without autoBraking the agent may overshoot, so 3 (about 1.73 units) is
        // used. Losing the path also ends the walk.
        var distance = (m_currentPoiTarget.Position - m_navMeshAgent.transform.position).ToVector2XZ();
        var minDistance = 0.03f;

        if (m_navMeshAgent != null && !m_navMeshAgent.autoBraking)
        {
            minDistance = 3f;
        }

        return distance.SqrMagnitude() < minDistance || !m_navMeshAgent.hasPath;
    }

    private void FinishNavigation()
    {
        // Called while m_duringWalk is still true, so the agent is actually stopped.
        PauseNavigation();

        m_animationLogic.FaceUpdateMode = m_currentPoiTarget.PossibleFaceOrientation;
        m_animationLogic.RefreshFaceOrientation(0);
        
        m_duringWalk = false;
        this.InvokeNavigationFinish();
    }
    
    private void InvokeNavigationFinish()
    {
        OnNavigationEnd.Invoke();
    }

    public void PauseNavigation()
    {
        if (m_duringWalk)
        {
            m_navMeshAgent.isStopped = true;
        }
    }

    public void ResumeNavigation()
    {
        if (m_duringWalk)
        {
            m_animationLogic.QueueAnimation("walk", true);
            m_navMeshAgent.isStopped = false;
        }
    }

    public static Vector3 PrepareClosestNavmeshPosition(Vector3 wantedPosition)
    {
        // Searches within 500 units on area mask 1. On failure the input position is returned
        // unchanged and a warning is logged.
        if (NavMesh.SamplePosition(wantedPosition, out var hit, 500, 1))
        {
            wantedPosition = hit.position;
        }
        else
        {
            Debug.LogWarningFormat("Could not find close position on Navmesh for position: {0}", wantedPosition.ToStringExact());
        }

        return wantedPosition;
    }
}
