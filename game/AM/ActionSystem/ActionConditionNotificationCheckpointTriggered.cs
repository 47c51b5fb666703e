/*
 * Condition that is true once the meta system is initialized and a notification-permission
 * checkpoint's Triggered flag equals the configured value, true by default. The checkpoint is
 * looked up lazily and cached.
 */
using UnityEngine;
using Sirenix.OdinInspector;
using AM.MetaSystem;
using LazyUtils;

namespace AM.ActionSystem
{
    public class ActionConditionNotificationCheckpointTriggered : ActionCondition
    {
        [SerializeField, BoxGroup("Condition")]
        LazyMetaObject m_lazyCheckpoint;
        [SerializeField, BoxGroup("Condition")]
        bool m_triggered = true;
        NotificationPermissionCheckpoint _checkpoint;
        NotificationPermissionCheckpoint checkpoint
        {
            get{
                if (null == _checkpoint)
                    _checkpoint = m_lazyCheckpoint.GetMetaObject<NotificationPermissionCheckpoint>();
                return _checkpoint;
            }
        }
        protected override bool IsTrue()
        {
            // The Initialized check runs first, so the checkpoint is not looked up before the meta
            // system is ready.
            return MetaManager.Initialized && (checkpoint.Triggered == m_triggered);
        }
    }
}
