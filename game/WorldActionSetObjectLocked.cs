/*
 * Action that sets the Locked flag on each configured meta object that implements ILockable to one
 * shared value.
 */
using System.Collections.Generic;
using LazyUtils;
using UnityEngine;

public class WorldActionSetObjectLocked : WorldActionBase
{
    [SerializeField] private List<LazyMetaObject> m_lazyTargetObjects;
    [SerializeField] private bool m_locked;
    
    protected override void ExecuteAction()
    {
        foreach (var lazyObject in m_lazyTargetObjects)
        {
            // Null entries and objects that cannot be locked are skipped without any log.
            if (lazyObject == null)
            {
                continue;
            }

            if (lazyObject.MetaObject is ILockable lockable)
            {
                lockable.Locked = m_locked;
            }
        }
    }
}
