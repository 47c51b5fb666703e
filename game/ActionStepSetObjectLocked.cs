/*
 * Action step that sets the Locked flag to the configured value on each listed meta object that
 * implements ILockable.
 */
using System.Collections;
using System.Collections.Generic;
using LazyUtils;
using UnityEngine;

public class ActionStepSetObjectLocked : AM.ActionSystem.ActionStep
{
    [SerializeField] private List<LazyMetaObject> m_lazyTargetObjects;
    [SerializeField] private bool m_locked;

    protected override IEnumerator OnRun()
    {
        foreach (var lazyTargetObject in m_lazyTargetObjects)
        {
            // Empty entries and non-lockable objects are skipped silently, so one bad entry does
            // not stop the rest of the list.
            if (lazyTargetObject == null)
            {
                continue;
            }

            var lockableObject = lazyTargetObject.MetaObject as ILockable;
            if (lockableObject != null)
            {
                lockableObject.Locked = m_locked;
            }
        }

        yield break;
    }
}
