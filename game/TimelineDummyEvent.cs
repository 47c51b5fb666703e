/*
 * Deactivates itself on Awake and invokes its event on each later activation, so activating the
 * object fires the event.
 */
using UnityEngine;
using UnityEngine.Events;

public class TimelineDummyEvent : MonoBehaviour
{
    [SerializeField]
    public UnityEvent m_timelineEvent;

    private void Awake()
    {
        gameObject.SetActive(false);
    }

    private void OnEnable()
    {
        m_timelineEvent.Invoke();
    }
}
