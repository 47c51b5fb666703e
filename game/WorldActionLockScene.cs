/*
 * Action that asks the EventsManager to lock or unlock the camera using the configured flag.
 */
using UnityEngine;

public class WorldActionLockScene : WorldActionBase
{
    [SerializeField] private bool m_isLocked;

    protected override void ExecuteAction()
    {
        AM.Singleton<EventsManager>.Instance.FireCameraSetLockRequest(m_isLocked);
    }
}
