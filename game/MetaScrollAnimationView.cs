/*
 * Scrolls a horizontal ScrollRect's content with a speed-based DOTween tween so that a target
 * world position moves toward the viewport, and can also tween to a normalized position. The
 * target is either given directly or found by a callback that searches the content. The result is
 * clamped to the content's scroll range. Inertia is off during the tween and is turned back on
 * when it completes, and then the stored OnComplete callback runs.
 */
using DG.Tweening;
using MetaModel;
using AM.MetaSystem;
using UnityEngine;
using UnityEngine.UI;
using AM.LocaleSystem;
using TMPro;
using System;
using AM.LazySystem;
using UniRx;

public class MetaScrollAnimationView : MetaView
{
    [Header("Animation params")] [SerializeField] private float m_speed = 1500f;
    [SerializeField] private float m_scrollDelay;
    [SerializeField] private Ease m_scrollEase = Ease.OutSine;

    [SerializeField] private ScrollRect m_scrollRect;
    [SerializeField] private RectTransform m_scrollContent;
    private Action m_onCompleteAction;
    
    private RectTransform m_scrollRectTransform;

    protected override void OnInitialize()
    {
        if (m_scrollRect != null)
        {
            m_scrollRectTransform = m_scrollRect.GetComponent<RectTransform>();
        }
    }

    public override bool AcceptsObject(MetaObject value)
    {
        return true;
    }

    public MetaScrollAnimationView PlayAnimation(Func<GameObject, Vector3> findTarget, float? customDelay = null)
    {
        var target = findTarget(m_scrollContent.gameObject);
        return PlayAnimation(target, customDelay);
    }

    public MetaScrollAnimationView PlayAnimation(Vector3 target, float? customDelay = null)
    {
        if (m_scrollRect == null)
        {
            return this;
        }

        var targetPos = (Vector2) m_scrollContent.anchoredPosition;
        // This is the horizontal offset between the content origin and the target in scroll-rect
        // local space. For example, content at x=0 and a target at x=300 give -300.
        targetPos.x = m_scrollRect.transform.InverseTransformPoint(m_scrollContent.transform.position).x -
                      m_scrollRect.transform.InverseTransformPoint(target).x;

        var vpWidth = m_scrollRectTransform.rect.width / 2f;

        // Adds half the viewport width: for an 800-wide viewport, -300 + 400 = 100, which the
        // clamp below turns into 0.
        var moveToX = targetPos.x + vpWidth;

        // Clamps between minus the content's sizeDelta.x and zero.
        if (-m_scrollContent.sizeDelta.x > moveToX)
        {
            moveToX = -m_scrollContent.sizeDelta.x;
        }
        else if (moveToX > 0)
        {
            moveToX = 0;
        }

        m_scrollRect.inertia = false;
        
        // Completes any running tween on the content, so the new tween starts from that tween's
        // end position.
        m_scrollContent.DOComplete(true);
        
        // With SetSpeedBased, m_speed is taken as units per second instead of as a duration.
        m_scrollContent
            .DOAnchorPosX(moveToX, m_speed)
            .SetDelay(customDelay ?? m_scrollDelay)
            .SetEase(m_scrollEase)
            .SetSpeedBased()
            .OnComplete(() =>
            {
                m_scrollRect.inertia = true;
                
                m_onCompleteAction?.Invoke();
            });

        return this;
    }
    
    /// <summary>
    /// Replaces any earlier callback, which then runs after every later PlayAnimation tween
    /// completes.
    /// </summary>
    public void OnComplete(Action onComplete)
    {
        m_onCompleteAction = onComplete;
    }
    
    public void ScrollTo(float normPosition)
    {
        // Finishes any running normalized-position tween before the new one starts at m_speed.
        m_scrollRect.DOComplete(true);

        m_scrollRect
            .DOHorizontalNormalizedPos(normPosition, m_speed)
            .SetEase(m_scrollEase)
            .SetSpeedBased();
    }
}
