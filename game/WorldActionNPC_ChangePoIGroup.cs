/*
 * Action that moves an NPC onto a new point-of-interest group, with the NPC taken from the group's
 * TargetNPC. Depending on its flags, it resets the NPC's navigation and switches the NPC to
 * navigation right away, and it logs the change.
 */
using LazyUtils;
using MetaModel;
using UnityEngine;

public class WorldActionNPC_ChangePoIGroup : WorldActionBase
{
    [SerializeField] private LazyMetaObject m_lazyPoiGroup;
    public bool skipNavigation;
    public bool saveAsStartPoi;
    public bool waitForScenarioBehaviourEnd;

    protected override void ExecuteAction()
    {
        NPCPoiGroupData poiGroup = LazyUtils.LazyUtils.GetMetaObject<NPCPoiGroupData>(m_lazyPoiGroup);
        if (poiGroup == null)
        {
            return;
        }

        // The group names its own NPC, so only the group needs to be set in the inspector.
        poiGroup.TargetNPC.CurrentPoiGroup = poiGroup;
        
        if (skipNavigation)
        {
            // Navigation is reset before any immediate switch, so the switch below starts with a
            // reset navigation state.
            poiGroup.TargetNPC.ResetNavigation();
        }
        
        // When false, the NPC moves now instead of waiting for its scenario behaviour to end.
        if (waitForScenarioBehaviourEnd == false)
        {
            poiGroup.TargetNPC.SwitchToNavigationImmediate();
        }
        
        Debug.Log($"change poi group {poiGroup} {poiGroup.TargetNPC} {skipNavigation} {saveAsStartPoi}");
    }
}
