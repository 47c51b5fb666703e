/*
 * Action that resolves the configured NPC meta object and returns early when it cannot be found.
 */
using LazyUtils;
using MetaModel;
using UnityEngine;

public class WorldActionNPC_ForceRefreshBehaviour : WorldActionBase
{
    [SerializeField] private LazyMetaObject m_lazyNpcObject;
    
    protected override void ExecuteAction()
    {
       MetaNPC metaNpc = LazyUtils.LazyUtils.GetMetaObject<MetaNPC>(m_lazyNpcObject);
       if (metaNpc == null)
       {
           return;
       }
    }
}
