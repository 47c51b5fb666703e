/*
 * Slides a RectTransform between a shown position and a hide position with DOTween, optionally
 * fading a CanvasGroup and toggling its raycasts alongside. SetVisible records the new state first
 * and then calls ShowAnim or HideAnim, which either snap to the end state or start a position
 * tween plus a parallel fade. Both paths end in InvokeCallback, which picks OnShow or OnHide from
 * the recorded state, so the callback matches the latest request. In absolute mode the shown
 * position is the anchored position captured in Awake; in relative mode m_HidePosition is an
 * offset added on hide and subtracted on show.
 */
using System;
using DG.Tweening;
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class SlidePanel : MonoBehaviour
{
    [SerializeField]
    private bool m_Relative = false;

    [SerializeField] 
    private float m_ShowDelay = 0f;
    
    [SerializeField] 
    private float m_HideDelay = 0f;
    
    [SerializeField] 
    private Vector2 m_HidePosition = Vector2.zero;
    
    [Space(10)]
    [SerializeField] 
    private float m_ShowTime = 0.2f;
    
    [SerializeField] 
    private Ease m_ShowEase = Ease.OutExpo;
    
    [Space(10)]
    [SerializeField] 
    private float m_HideTime = 0.2f;
    
    [SerializeField] 
    private Ease m_HideEase = Ease.InExpo;

    [Space(10)]
    [SerializeField] private CanvasGroup m_canvasGroup;
    [SerializeField] private float m_showAlpha = 1f;
    [SerializeField] private float m_hideAlpha;
    [SerializeField] private bool m_toggleRaycasts = true;
    [SerializeField] private bool m_ignoreTimescale = false;
    [SerializeField] private bool m_hideOnAwake = false;
    
    public bool Visible => m_CurrentVisible;
    /// <summary>
    /// Tracks only the position tween; the fade shares its delay and time.
    /// </summary>
    public bool Animating => m_CurrentAnimation != null && !m_CurrentAnimation.IsComplete();

    public float ShowAnimationTime => m_ShowTime + m_ShowDelay;
    
    public float HideAnimationTime => m_HideTime + m_HideDelay;

    public Action OnHide;
    public Action OnShow;

    private RectTransform m_RectTransform;

    private Vector2 m_ShowPosition;
    private bool m_CurrentVisible;
    private Tweener m_CurrentAnimation;
    private Tweener m_CurrentCanvasGroupAnimation;

    private RectTransform rectTransform
    {
        get
        {
            if (m_RectTransform == null)
            {
                m_RectTransform = GetComponent<RectTransform>();
            }

            return m_RectTransform;
        }
    }
    
    public void SetVisible(bool value, bool animate)
    {
        // Asking for the state already recorded only matters without animation: any running tween
        // is completed so the panel snaps to its end, and that completion fires OnAnimComplete,
        // raising the callback for the current state.
        if (m_CurrentVisible == value)
        {
            if (!animate)
            {
                StopAnim();
            }
            return;
        }

        m_CurrentVisible = value;

        if (m_CurrentVisible)
        {
            ShowAnim(animate);
        }
        else
        {
            HideAnim(animate);
        }
    }

    /// <summary>
    /// Polls once per frame until the position tween is gone or complete; returns at once when
    /// nothing is running.
    /// </summary>
    public System.Collections.IEnumerator WaitForAnimationComplete()
    {
        while (m_CurrentAnimation != null && !m_CurrentAnimation.IsComplete()) {
            yield return null;
        }
    }
    
    protected virtual void Awake()
    {
        // The layout position becomes the shown position and the panel starts as visible, so
        // m_hideOnAwake has to go through SetVisible to snap it hidden without animation.
        m_ShowPosition = rectTransform.anchoredPosition;
        m_CurrentVisible = true;
        
        if (m_hideOnAwake)
            SetVisible(false, false);
    }

    /// <summary>
    /// Odin inspector buttons for testing an animated show or hide from the editor.
    /// </summary>
    [Sirenix.OdinInspector.Button]
    private void Show()
    {
        SetVisible(true, true);
    }

    [Sirenix.OdinInspector.Button]
    private void Hide()
    {
        SetVisible(false, true);
    }

    protected void ShowAnim(bool animate)
    {
        // A zero or negative show time falls back to the instant path.
        animate &= m_ShowTime > 0f;

        // The old tween's completion callback is removed before StopAnim completes it, because
        // m_CurrentVisible has already flipped and OnAnimComplete would otherwise raise the new
        // state's callback before its animation runs.
        if (m_CurrentAnimation != null)
            m_CurrentAnimation.OnComplete(null);
        StopAnim();

        if (!animate)
        {
            if (m_Relative)
            {
                // Undoes the offset added on hide: with m_HidePosition (0, -300), a panel shown at
                // (0, 0) and hidden at (0, -300) returns to (0, 0).
                rectTransform.anchoredPosition -= m_HidePosition;
            }
            else
            {
                rectTransform.anchoredPosition = m_ShowPosition;
            }

            if (m_canvasGroup != null)
            {
                m_canvasGroup.alpha = m_showAlpha;

                if (m_toggleRaycasts)
                {
                    m_canvasGroup.blocksRaycasts = true;
                }
            }
            
            InvokeCallback();
        }
        else
        {
            if (m_Relative)
            {
                // With SetRelative below, this target becomes a move by -m_HidePosition from the
                // current position, mirroring the snap path.
                m_CurrentAnimation = rectTransform.DOAnchorPos(-m_HidePosition, m_ShowTime);
            }
            else
            {
                m_CurrentAnimation = rectTransform.DOAnchorPos(m_ShowPosition, m_ShowTime);
            }

            m_CurrentAnimation.SetDelay(m_ShowDelay).SetEase(m_ShowEase)
                              .SetRelative(m_Relative).SetUpdate(m_ignoreTimescale).OnComplete(OnAnimComplete);

            if (m_canvasGroup != null)
            {
                // The fade uses the same delay, time, ease and timescale mode as the slide, so
                // both finish together.
                m_CurrentCanvasGroupAnimation = 
                    m_canvasGroup.DOFade(m_showAlpha, m_ShowTime).SetDelay(m_ShowDelay).SetEase(m_ShowEase).SetUpdate(m_ignoreTimescale)
                        .OnStart(() => {
                            // Raycasts come on when the fade starts, after the delay, so the panel
                            // takes no input while still waiting.
                            if (m_toggleRaycasts)
                            {
                                m_canvasGroup.blocksRaycasts = true;
                            }
                        })
                        .OnComplete(() => { m_CurrentCanvasGroupAnimation = null; });
            }
        }
    }

    protected void HideAnim(bool animate)
    {
        // Same fallback as ShowAnim: with no hide time the panel snaps, and the old callback is
        // cleared below for the same reason.
        animate &= m_HideTime > 0f;

        if (m_CurrentAnimation != null)
            m_CurrentAnimation.OnComplete(null);
        StopAnim();

        if (!animate)
        {
            if (m_Relative)
            {
                rectTransform.anchoredPosition += m_HidePosition;
            }
            else
            {
                rectTransform.anchoredPosition = m_HidePosition;
            }

            if (m_canvasGroup != null)
            {
                m_canvasGroup.alpha = m_hideAlpha;

                if (m_toggleRaycasts)
                {
                    m_canvasGroup.blocksRaycasts = false;
                }
            }
            
            InvokeCallback();
        }
        else
        {
            // In relative mode SetRelative turns this into a move by m_HidePosition; otherwise it
            // is the absolute hide position.
            m_CurrentAnimation = rectTransform.DOAnchorPos(m_HidePosition, m_HideTime);

            m_CurrentAnimation.SetDelay(m_HideDelay).SetEase(m_HideEase)
                              .SetRelative(m_Relative).SetUpdate(m_ignoreTimescale).OnComplete(OnAnimComplete);
            
            if (m_canvasGroup != null)
            {
                m_CurrentCanvasGroupAnimation = 
                    m_canvasGroup.DOFade(m_hideAlpha, m_HideTime).SetDelay(m_HideDelay).SetEase(m_HideEase).SetUpdate(m_ignoreTimescale)
                        .OnStart(() => {
                            // Raycasts are cut as the fade begins, so the panel stops taking input
                            // while still sliding out.
                            if (m_toggleRaycasts)
                            {
                                m_canvasGroup.blocksRaycasts = false;
                            }
                        })
                        .OnComplete(() => { m_CurrentCanvasGroupAnimation = null; });
            }
        }
    }

    protected void StopAnim()
    {
        if (m_CurrentAnimation != null)
        {
            // Complete jumps the tween to its end values and fires its OnComplete if one is still
            // attached; the field is cleared either way.
            if (!m_CurrentAnimation.IsComplete())
            {
                m_CurrentAnimation.Complete();
            }

            m_CurrentAnimation = null;
        }

        if (m_CurrentCanvasGroupAnimation != null)
        {
            if (!m_CurrentCanvasGroupAnimation.IsComplete())
            {
                m_CurrentCanvasGroupAnimation.Complete();
            }

            m_CurrentCanvasGroupAnimation = null;
        }
    }

    protected void OnAnimComplete()
    {
        m_CurrentAnimation = null;
        InvokeCallback();
    }

    protected void InvokeCallback()
    {
        // Chooses by the recorded state, not by which animation finished.
        Action target = m_CurrentVisible ? OnShow : OnHide;

        if (target != null)
        {
            target();
        }
    }
}
