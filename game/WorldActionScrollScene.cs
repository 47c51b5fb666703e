/*
 * Action that asks EventsManager to scroll the scene toward a target transform, passing the
 * configured fly speed and DOTween easing curve.
 */
using DG.Tweening;
using UnityEngine;

public class WorldActionScrollScene : WorldActionBase
{
    [SerializeField] private Transform m_target;
    [Tooltip("when set to 0 scroll scene will use camera default fly speed")]
    [SerializeField] private float m_flySpeed;
    [SerializeField] private Ease m_accelerationCurve = Ease.InOutSine;

    protected override void ExecuteAction()
    {
        // Only the request is fired here; the scroll itself is carried out by whatever handles it.
        AM.Singleton<EventsManager>.Instance.FireScrollSceneRequest(
            m_target, 
            m_flySpeed, 
            m_accelerationCurve);
    }
}
