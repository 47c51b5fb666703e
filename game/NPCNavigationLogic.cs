/*
 * Base for NPC movement components. Initialize stores the NPC and its starting point and
 * subscribes ResetNavigation to the NPC's reset event, and OnDestroy removes that subscription;
 * NpcOnMapController listens to OnNavigationEnd.
 */
using UnityEngine;
using UnityEngine.Events;

public abstract class NPCNavigationLogic : MonoBehaviour
{
    protected MetaModel.MetaNPC m_npc;
    protected MetaModel.NPCPoiData m_currentPoiTarget;
    
    public UnityEvent OnNavigationEnd;

    public abstract bool StartNavigation();
    public abstract void ResetNavigation();

    public virtual void Initialize(MetaModel.MetaNPC npc, MetaModel.NPCPoiData startPoi)
    {
        m_npc = npc;
        m_currentPoiTarget = startPoi;
        m_npc.OnResetNavigation.AddListener(ResetNavigation);
    }

    private void OnDestroy()
    {
        // Initialize must have run before destruction, since m_npc is used here without a check.
        m_npc.OnResetNavigation.RemoveListener(ResetNavigation);
    }
}
