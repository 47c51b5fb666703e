/*
 * Action that renames an NPC meta object to the configured localized string, and does nothing when
 * the NPC cannot be resolved.
 */
using AM.LocaleSystem;
using LazyUtils;
using MetaModel;
using UnityEngine;

public class WorldActionNPC_ChangeName : WorldActionBase
{
    [SerializeField] private LazyMetaObject m_npc;
    [SerializeField] private LocaleString m_newName;
    
    protected override void ExecuteAction()
    {
        MetaNPC targetNPC = LazyUtils.LazyUtils.GetMetaObject<MetaNPC>(m_npc);
        if (targetNPC == null)
        {
            return;
        }

        // The LocaleString is turned into a plain string through its explicit cast at the moment
        // the action runs.
        targetNPC.ObjectName = (string)m_newName;
    }
}
