/*
 * Shakes this object's position whenever the board shake event fires, and invokes OnShakeStart and
 * OnShakeEnd around each shake.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(Transform))]
public class Shaker : MonoBehaviour
{
    [SerializeField]
    private float m_duration = 0.3f;
    [SerializeField]
    private float m_strength = 15;
    [SerializeField]
    private int m_vibrato = 30;
    [SerializeField]
    private float m_randomness = 90;

    public UnityEvent OnShakeStart, OnShakeEnd;

    private DG.Tweening.Tween m_shakeTween;

    private void Start()
    {
        M3_EventSystem.OnBoardShake += DOShake;
    }

    /// <summary>
    /// Unsubscribes only while the event system still reports itself initialized.
    /// </summary>
    private void OnDestroy()
    {
        if (M3_EventSystem.Initialized)
            M3_EventSystem.OnBoardShake -= DOShake;
    }

    private void DOShake()
    {
        // While a shake tween exists, further shake events are ignored. The completion callback
        // clears the field, so the next event can start a new shake.
        if(m_shakeTween == null)
        {
            m_shakeTween =
                transform.DOShakePosition(m_duration, m_strength, m_vibrato, m_randomness)
                    .OnStart(() => { OnShakeStart.Invoke(); })
                    .OnComplete(() => { OnShakeEnd.Invoke(); m_shakeTween = null; });
        }
    }
}
