/*
 * Fades a full-screen canvas to opaque, holds it, then fades it back out and disables the canvas.
 * The timing properties let callers line up work with the fade: with the defaults of 0.5 and 0.25,
 * opacity peaks at 0.5 s, fade-out starts at 0.75 s and the sequence ends at 1.25 s.
 */
using AM.MetaSystem;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Utils;

[RequireComponent(typeof(CanvasGroup), typeof(Canvas))]
public class MetaFullScreenFadeView : MetaView
{
    [SerializeField] private float m_fadeDuration = 0.5f;
    [SerializeField] private float m_blackScreenDuration = 0.25f;

    private CanvasGroup m_canvasGroup;
    private Canvas m_canvas;
    private Sequence m_sequence;

    public float FadeDuration => m_fadeDuration;

    /// <summary>
    /// With the default 0.5-second fade this is 0.25 s, a quarter second before the screen is fully
    /// opaque.
    /// </summary>
    public float BeforeFadeComplete => FadeDuration - 0.25f;

    /// <summary>
    /// Time at which the fade-out begins, which is 0.75 s with the defaults.
    /// </summary>
    public float AfterFadeComplete => FadeDuration + m_blackScreenDuration;
    
    protected override void OnInitialize()
    {
        m_canvasGroup = gameObject.GetComponent<CanvasGroup>();
        m_canvas = gameObject.GetComponent<Canvas>();
    }
    
    public override bool AcceptsObject(MetaObject value)
    {
        return true;
    }

    public Sequence PlayFadeAnimation()
    {
        // Completing the previous sequence with its callbacks runs its OnComplete, which disables
        // the canvas, before it is enabled again below.
        m_sequence?.Complete(true);

        m_canvas.SetEnabled(true);
        
        m_sequence = DOTween.Sequence()
                            .Append(m_canvasGroup.DOFade(1, m_fadeDuration))
                            .Insert((m_fadeDuration + m_blackScreenDuration), m_canvasGroup.DOFade(0, m_fadeDuration))
                            .OnComplete(() => { m_canvas.SetEnabled(false); });

        return m_sequence;
    }
}
