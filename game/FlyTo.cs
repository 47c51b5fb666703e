/*
 * Flies the object to a target with DOTween, optionally along a curved path. In canvas-space mode,
 * FlyStart first places the object over an exposed world object as seen by a source camera. It
 * then resolves the target, which is either a set RectTransform or an exposed object from the
 * action manager. Next it starts a straight move and a sideways arc tween. Both tweens are
 * blendable, so their offsets add up on the same transform. IsRectTransformSelected and
 * IsCanvasSpaceSelected control which fields the inspector shows.
 */
using System.Linq;
using AM;
using DG.Tweening;
using AM.ActionSystem;
using AM.CameraSystem;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;
using Unity.Linq;

public class FlyTo : MonoBehaviour
{
    private enum FromType
    {
        CurrentTransform,
        CanvasSpace
    }

    private enum TargetType
    {
        RectTransform,
        ExposedObject
    }

    [Header("Fly")] [SerializeField] private float m_flyTime = .5f;
    [SerializeField] private float m_delay = 0;
    
    [SerializeField] private FromType m_fromMode = FromType.CurrentTransform;
    [ShowIf("IsCanvasSpaceSelected")] [SerializeField] private AMCameraType m_sourceCamera = AMCameraType.Main;
    [ShowIf("IsCanvasSpaceSelected")] [SerializeField] private ActionExposedObjectAsset m_exposedFrom;
    [ShowIf("IsCanvasSpaceSelected")] [SerializeField] private AMCameraType m_targetCamera;
    
    [SerializeField] private TargetType m_targetType = TargetType.RectTransform;
    [HideIf("IsRectTransformSelected"), SerializeField] private ActionExposedObjectAsset m_exposedTarget;
    [ShowIf("IsRectTransformSelected")] [SerializeField] private RectTransform m_target;
    
    [ShowIf("IsRectTransformSelected")] [SerializeField] private RectTransform m_fromRectTransform;
    [SerializeField] private Ease m_flyEase = Ease.InSine;
    [SerializeField] private bool m_flyOnActive = true;
    [SerializeField] private float m_curveMagnitude = 0.2f;

    public UnityEvent OnFlyStart;
    public UnityEvent OnFlyEnd;

    /// <summary>
    /// The target is resolved on every read, so an exposed target is looked up again for each
    /// flight.
    /// </summary>
    private Transform Target 
    {
        get {
            if (m_targetType == TargetType.RectTransform)
            {
                return m_target;
            } 
            
            return AM.Singleton<ActionManager>.Instance.ResolveExposedObject<Transform>(m_exposedTarget);
        }
    }

    private bool IsRectTransformSelected()
    {
        return m_targetType == TargetType.RectTransform;
    }

    private bool IsCanvasSpaceSelected()
    {
        return m_fromMode == FromType.CanvasSpace;
    }

    private void OnEnable()
    {
        if (!m_flyOnActive)
        {
            return;
        }

        FlyStart();
    }

    public void FlyStart()
    {
        SetFromPosition();
        
        var target = Target;
        
        if (gameObject == null)
        {
            return;
        }
        
        var from = gameObject.transform;

        if (target == null || from == null)
        {
            return;
        }

        // The object moves by this offset, measured at call time, so it does not follow a target
        // that moves later.
        var s = target.position - from.position;

        from.DOBlendableMoveBy(s, m_flyTime)
            .SetEase(m_flyEase)
            .SetDelay(m_delay)
            .OnStart(() => OnFlyStart.Invoke())
            .OnComplete(() => OnFlyEnd.Invoke());

        if (m_curveMagnitude != 0f)
        {
            // Example: s = (10, 0) gives the perpendicular (0, 10), normalized to (0, 1) and
            // scaled by 10 * 0.2 to (0, 2). The arc moves out 2 units over half the flight and
            // back over the yoyo second loop, so it ends with no net offset. The z of s plays no
            // part in the arc.
            var c = new Vector2(-s.y, s.x);

            c.Normalize();
            c *= s.magnitude * m_curveMagnitude;

            from.DOBlendableMoveBy(c, m_flyTime * .5f).SetEase(Ease.OutSine)
                .SetDelay(m_delay)
                .SetLoops(2, LoopType.Yoyo);
        }
    }

    public float GetFlyTime()
    {
        // This is the time until the move ends. The arc uses the same delay and two half-length
        // loops, so it finishes at the same moment.
        return m_flyTime + m_delay;
    }

    public void SetFlightTarget(RectTransform target)
    {
        m_target = target;
    }

    /// <summary>
    /// Copies the given transform's world position onto this object's RectTransform; without a
    /// RectTransform it does nothing.
    /// </summary>
    public void SetFlightStart(RectTransform from)
    {
        var rt = GetComponent<RectTransform>();
        if (rt == null)
        {
            return;
        }

        rt.position = from.position;
    }
    
    private void SetFromPosition()
    {
        if (m_fromMode != FromType.CanvasSpace)
        {
            return;
        }

        var rt = GetComponent<RectTransform>();
        if (rt == null)
        {
            return;
        }
        
        // Nearest Canvas on this object or its ancestors.
        var canvas = gameObject.AncestorsAndSelf().OfComponent<Canvas>().FirstOrDefault() as Canvas;
        if (canvas == null)
        {
            return;
        }
        
        var sourceCamera = AM.Singleton<CameraManager>.Instance.GetCamera(m_sourceCamera)?.CameraObject;
        if (sourceCamera == null)
        {
            return;
        }

        var targetCamera = AM.Singleton<CameraManager>.Instance.GetCamera(m_targetCamera)?.CameraObject;
        if (targetCamera == null)
        {
            return;
        }

        var target = AM.Singleton<ActionManager>.Instance.ResolveExposedObject<Transform>(m_exposedFrom);
        if (target == null)
        {
            return;
        }
        
        var targetPosition = WorldToCanvasPosition(canvas, sourceCamera, targetCamera, target.position);

        rt.position = targetPosition;
    }

    /// <summary>
    /// Maps a world position to a world point on the canvas. It projects to the screen with the
    /// source camera, converts into the canvas rect's local space, then returns to world space
    /// through the canvas transform. Overlay canvases get a null camera, as RectTransformUtility
    /// expects for screen-space overlay.
    /// </summary>
    private Vector3 WorldToCanvasPosition(Canvas canvas, Camera sourceCamera, Camera targetCamera, Vector3 position)
    {
        var component = canvas.GetComponent<RectTransform>();
        var point = RectTransformUtility.WorldToScreenPoint(sourceCamera, position);
        RectTransformUtility.ScreenPointToLocalPointInRectangle(component, point, canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : targetCamera, out var result);
        return canvas.transform.TransformPoint(result);
    }
}
