/*
 * Slides a RectTransform panel between its resting anchored position and off-screen points on
 * chosen edges, with a squash-and-stretch settle after showing. SetVisible is the entry point. It
 * completes any running sequence, flips the visible state and calls ShowAnim or HideAnim, which
 * either snap at once or build a DOTween sequence. When a transition finishes, snapped or
 * animated, InvokeCallback fires OnShow or OnHide according to the state at that moment. Awake
 * takes the current anchored position as the shown position, so the panel must be laid out in its
 * shown place before Awake runs.
 */
using AM;
using DG.Tweening;
using System;
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class TweenPanel : MonoBehaviour
{
    private enum AnimationDirection
    {
        Top,
        Bottom,
        Left,
        Right
    }

    [Space(10)]
    [SerializeField]
    private AnimationDirection m_startEdge;
    [SerializeField]
    private AnimationDirection m_endEdge;
    [SerializeField]
    private float m_showDelay;
    [SerializeField]
    private float m_hideDelay;
    /// <summary>
    /// Each edge value sets one axis of an off-screen anchored position, and the other axis is 0.
    /// For example, Top gives (0, 768) and Left gives (-1366, 0).
    /// </summary>
    [SerializeField]
    private float m_topEdgeValue = 768;
    [SerializeField]
    private float m_bottomEdgeValue = -768;
    [SerializeField]
    private float m_leftEdgeValue = -1366;
    [SerializeField]
    private float m_rightEdgeValue = 1366;

    [Space(10)]
    [SerializeField]
    private float m_showTime = 0.2f;
    [SerializeField]
    private Ease m_showEase = Ease.OutSine;

    [Space(10)]
    [SerializeField]
    private float m_hideTime = 0.2f;
    [SerializeField]
    private Ease m_hideEase = Ease.InSine;

    private RectTransform m_rectTransform;

    private Vector2 m_showPosition;
    private Vector2 m_startPosition;
    private Vector2 m_hidePosition;

    /// <summary>
    /// Set to true in Awake, so the panel is assumed visible at first. A first SetVisible(true,
    /// ...) therefore does nothing.
    /// </summary>
    private bool m_currentVisible;
    private Sequence m_currentAnimation;

    public bool Visible => m_currentVisible;
    public bool Animating => m_currentAnimation != null && !m_currentAnimation.IsComplete();

    /// <summary>
    /// The extra 0.4 seconds covers the scale settle steps of 0.15 + 0.15 + 0.1. With the defaults,
    /// 0.2 + 0 + 0.4 gives 0.6.
    /// </summary>
    public float ShowAnimationTime => m_showTime + m_showDelay + 0.4f;
    /// <summary>
    /// Hiding has no scale phase, so only the slide and its delay count.
    /// </summary>
    public float HideAnimationTime => m_hideTime + m_hideDelay;
    
    public Action OnHide;
    public Action OnShow;

    /// <summary>
    /// Looks the component up lazily and caches it, so the property works whenever it is first
    /// used.
    /// </summary>
    private RectTransform rectTransform
    {
        get
        {
            if (m_rectTransform == null)
                m_rectTransform = GetComponent<RectTransform>();
            return m_rectTransform;
        }
    }

    public void SetVisible(bool value, bool animate)
    {
        // When the state is already the requested one and animate is false, any running sequence
        // is completed at once. When animate is true, a running sequence keeps going.
        if (m_currentVisible == value)
        {
            if (!animate)
                StopAnim();
            return;
        }

        // Completing the previous sequence first makes it jump to its end values before the new
        // transition starts from known positions.
        StopAnim();
        m_currentVisible = value;

        if (m_currentVisible)
        {
            ShowAnim(animate);
        }
        else
        {
            HideAnim(animate);
        }
    }

    public IEnumerator WaitForAnimationComplete()
    {
        while (m_currentAnimation != null && !m_currentAnimation.IsComplete()) yield return null;
    }

    protected virtual void Awake()
    {
        m_showPosition = rectTransform.anchoredPosition;
        switch (m_startEdge)
        {
            case AnimationDirection.Top:
                m_startPosition = new Vector2(0, m_topEdgeValue);
                break;
            case AnimationDirection.Bottom:
                m_startPosition = new Vector2(0, m_bottomEdgeValue);
                break;
            case AnimationDirection.Left:
                m_startPosition = new Vector2(m_leftEdgeValue, 0);
                break;
            case AnimationDirection.Right:
                m_startPosition = new Vector2(m_rightEdgeValue, 0);
                break;
            default:
                break;
        }
        switch (m_endEdge)
        {
            case AnimationDirection.Top:
                m_hidePosition = new Vector2(0, m_topEdgeValue);
                break;
            case AnimationDirection.Bottom:
                m_hidePosition = new Vector2(0, m_bottomEdgeValue);
                break;
            case AnimationDirection.Left:
                m_hidePosition = new Vector2(m_leftEdgeValue, 0);
                break;
            case AnimationDirection.Right:
                m_hidePosition = new Vector2(m_rightEdgeValue, 0);
                break;
            default:
                break;
        }

        m_currentVisible = true;
    }

    protected void ShowAnim(bool animate)
    {
        // A show time of zero or less forces an instant snap even when animation is requested.
        animate &= (m_showTime > 0);
        StopAnim();
        
        if (!animate)
        {
            rectTransform.anchoredPosition = m_showPosition;
            InvokeCallback();
            return;
        }

        // For Left or Right starts, the overshoot squashes X to 0.92 and stretches Y to 1.08, then
        // rebounds to 1.02 and 0.98, then returns to 1. Top and Bottom starts swap the axes.
        float scaleYDelta = 1.08f;
        float scaleXDelta = 0.92f;
        float scaleYDeltaT = 0.98f;
        float scaleXDeltaT = 1.02f;
        if (m_startEdge == AnimationDirection.Top || m_startEdge == AnimationDirection.Bottom)
        {
            scaleYDelta = 0.92f;
            scaleXDelta = 1.08f;
            scaleYDeltaT = 1.02f;
            scaleXDeltaT = 0.98f;
        }

        // The panel is placed at the start edge first, so a show always slides in from that edge.
        rectTransform.anchoredPosition = m_startPosition;
        m_currentAnimation = DOTween.Sequence();
        m_currentAnimation.Append(rectTransform.DOAnchorPos(m_showPosition, m_showTime));
        // The delay and ease are set on the whole sequence, not on the slide alone.
        m_currentAnimation.SetDelay(m_showDelay);
        m_currentAnimation.SetEase(m_showEase);
        // Append adds each scale step after the one before. Join runs the Y scale at the same time
        // as the X scale in that step.
        m_currentAnimation.Append(rectTransform.DOScaleX(scaleXDelta, 0.15f));
        m_currentAnimation.Join(rectTransform.DOScaleY(scaleYDelta, 0.15f));
        m_currentAnimation.Append(rectTransform.DOScaleX(scaleXDeltaT, 0.15f));
        m_currentAnimation.Join(rectTransform.DOScaleY(scaleYDeltaT, 0.15f));
        m_currentAnimation.Append(rectTransform.DOScaleX(1f, 0.1f));
        m_currentAnimation.Join(rectTransform.DOScaleY(1f, 0.1f));
        m_currentAnimation.OnComplete(OnAnimComplete);
    }

    protected void HideAnim(bool animate)
    {
        animate &= (m_hideTime > 0);
        StopAnim();

        if (!animate)
        {
            rectTransform.anchoredPosition = m_hidePosition;
            InvokeCallback();
            return;
        }

        // The hide slide always starts from the shown position toward the end edge.
        rectTransform.anchoredPosition = m_showPosition;
        m_currentAnimation = DOTween.Sequence();
        m_currentAnimation.Append(rectTransform.DOAnchorPos(m_hidePosition, m_hideTime));
        m_currentAnimation.SetDelay(m_hideDelay);
        m_currentAnimation.SetEase(m_hideEase);
        m_currentAnimation.OnComplete(OnAnimComplete);
    }

    protected void StopAnim()
    {
        // An unfinished sequence is jumped to its end values rather than left where it stopped.
        // The reference is cleared, so Animating reports false afterwards.
        if (m_currentAnimation != null)
        {
            if (!m_currentAnimation.IsComplete())
                m_currentAnimation.Complete();
            m_currentAnimation = null;
        }
    }

    protected void OnAnimComplete()
    {
        m_currentAnimation = null;
        InvokeCallback();
    }

    protected void InvokeCallback()
    {
        // The callback is chosen by the state when it runs. For example, a finished hide fires
        // OnHide.
        Action a = m_currentVisible ? OnShow : OnHide;
        a?.Invoke();
    }
}
