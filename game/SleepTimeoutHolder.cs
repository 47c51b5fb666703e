/*
 * Holds a sleep timeout request with SleepTimeoutManager while this component is enabled, asking
 * either for a timeout in seconds or for never sleeping, and disposes it on disable.
 */
using Sirenix.OdinInspector;
using UnityEngine;

public class SleepTimeoutHolder : MonoBehaviour
{
    [SerializeField, PropertyRange(1, int.MaxValue), DisableIf(nameof(m_neverSleep))]
    private int m_sleepTimeout;
    [SerializeField]
    private bool m_neverSleep = false;

    private SleepTimeoutManager.SleepTimeoutRequest m_timeoutRequest = null;

    private void OnEnable()
    {
        if (m_timeoutRequest != null)
        {
            m_timeoutRequest.Dispose();
            m_timeoutRequest = null;
        }

        // The manager turns NeverSleep into int.MaxValue and returns null for zero, which is why
        // the request is null-checked before disposal.
        m_timeoutRequest = SleepTimeoutManager.EarlyInstance.Request(m_neverSleep ? SleepTimeout.NeverSleep : m_sleepTimeout);
    }

    private void OnDisable()
    {
        if (m_timeoutRequest != null)
        {
            m_timeoutRequest.Dispose();
            m_timeoutRequest = null;
        }
    }

    private void OnValidate()
    {
        if (!Application.isPlaying)
            return;

        // NOTE: reactivating enabled SleepTimeoutHolder will update the timeout request.

        if (enabled)
        {
            OnEnable();
        }
    }
}
