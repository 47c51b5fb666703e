/*
 * Shows a 0–1 progress value either by filling an Image or by pulling in the right edge of a
 * RectMask2D, with an optional percentage label and a tip object that follows the fill edge. Every
 * change to Progress goes through its setter into UpdateUI, so direct sets and each DOTween step
 * redraw the same way. SetProgress either sets the value at once or starts a tween that shows the
 * tip and plays its particles. When the tween ends, TipEffect stops the particles, waits
 * m_tipEffectDuration, hides the tip and only then raises AnimationCompleted.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using AM.AudioSystem;
using System.Collections;
using Sirenix.OdinInspector;

public class SimpleProgressBar : MonoBehaviour
{
    [SerializeField] private bool m_useRect2DMask;
    [SerializeField] private float m_progress;
    [SerializeField] private float m_speed = 1f;
    [SerializeField] private Ease m_ease = Ease.Linear;
    [SerializeField, ShowIf(nameof(m_useRect2DMask), true)] private RectMask2D m_mask2D;
    [SerializeField, HideIf(nameof(m_useRect2DMask), true)] private Image m_image;
    [SerializeField] private TextMeshProUGUI m_text;
    [SerializeField] private GameObject m_tip;
    [SerializeField] private float m_tipEffectDuration = 1f;
    [SerializeField] private AudioSample m_progressSound;

    public float Progress
    {
        get => m_progress;
        private set
        {
            m_progress = value;
            
            UpdateUI();
        }
    }

    public float AnimationSpeed
    {
        get => m_speed;
        set => m_speed = value;
    }
    
    public bool IsAnimating => m_tweener != null && m_tweener.IsPlaying();

    private Tweener m_tweener;
    /// <summary>
    /// Raised after the tip effect delay, not when the tween reaches its target, and not at all if
    /// the bar was inactive when the tween finished.
    /// </summary>
    public Action AnimationCompleted;

    private ParticleSystem[] m_tipFX;
    private float m_initialWidth;
    private RectTransform m_rt;

    private void Awake()
    {
        // Nulls whichever of m_image and m_mask2D is unused, so the null checks in UpdateUI drive
        // only the chosen mode; the mask width read here is the full width that later offsets are
        // measured against.
        if (m_useRect2DMask)
        {
            m_rt = m_mask2D.rectTransform;
            m_initialWidth = m_rt.rect.width;
            m_image = null;
        }
        else
        {
            m_mask2D = null;
        }

        if (m_tip)
        {
            m_tip.SetActive(false);
            // Inactive children are included because the tip is inactive here; the particles are
            // stopped so they only play during an animation.
            m_tipFX = m_tip.GetComponentsInChildren<ParticleSystem>(true);
            foreach (var ps in m_tipFX)
            {
                ps.Stop();
            }
        }
    }

    protected virtual void Start()
    {
        UpdateUI();
    }

    private void OnDestroy()
    {
        // Detaches the completion handler so a tween still running does not call back into a
        // destroyed bar.
        if (m_tweener != null)
        {
            m_tweener.onComplete -= OnAnimationCompleted;
        }
    }

    private void UpdateUI()
    {
        if (m_image != null)
        {
            m_image.fillAmount = m_progress;
        }

        if (m_mask2D != null)
        {
            // Pulls the mask's right edge in by the unfilled share of the starting width: width
            // 200 at progress 0.25 gives offsetMax.x = -150, leaving 50 visible.
            m_mask2D.rectTransform.offsetMax = new Vector2(-m_initialWidth * (1 - m_progress), m_rt.offsetMax.y);
        }

        if (m_text != null)
        {
            // Floors the percentage, so 0.999 shows 99% and only a value of 1 shows 100%.
            m_text.SetText(Mathf.FloorToInt(m_progress * 100).ToString() + "%");
        }

        if (m_tip != null)
        {
            var tipRT = m_tip.GetComponent<RectTransform>();

            if (tipRT != null)
            {
                if (m_useRect2DMask)
                {
                    // Puts the tip at the fill edge: width 200 and progress 0.25 place it at x =
                    // 50.
                    var newX = m_initialWidth * m_progress;
                    tipRT.anchoredPosition = new Vector2(newX, tipRT.anchoredPosition.y);
                }
                else
                {
                    // Only horizontal and vertical fill move the tip; other fill methods leave it
                    // where it is.
                    switch (m_image.fillMethod)
                    {
                        case Image.FillMethod.Horizontal:
                            var newX = m_image.rectTransform.rect.width * m_progress;
                            tipRT.anchoredPosition = new Vector2(newX, tipRT.anchoredPosition.y);
                            break;
                        case Image.FillMethod.Vertical:
                            var newY = m_image.rectTransform.rect.height * m_progress;
                            tipRT.anchoredPosition = new Vector2(tipRT.anchoredPosition.x, newY);
                            break;
                    }
                }
            }
        }
    }
    
    public void SetProgress(float progress, bool animate = true, float time = 0f)
    {
        // Kill does not fire onComplete, so a new call silently replaces a running animation.
        if (m_tweener != null)
        {
            m_tweener.Kill();
            m_tweener = null;
        }

        if (animate)
        {
            if (m_tip)
            {
                m_tip.SetActive(true);

                // m_tipFX is filled in Awake whenever a tip exists, so the sound plays on each
                // animated call that has a tip.
                if (m_tipFX != null)
                {
                    AudioManager.PlayOnce(m_progressSound);
                    foreach (var ps in m_tipFX)
                    {
                        ps.Play();
                    }
                }
            }
            
            // A time of zero derives the duration from speed in progress units per second: 0.2 to
            // 0.8 at speed 1 takes 0.6 seconds.
            if (time == 0)
            {
                time = (progress - m_progress) / m_speed;
            }
            
            // The tween reads and writes through Progress, so each step calls UpdateUI.
            m_tweener = DOTween.To(() => Progress, (p) => Progress = p, progress, time).SetEase(m_ease);
            m_tweener.onComplete += OnAnimationCompleted;
        }
        else
        {
            Progress = progress;
        }
    }

    /// <summary>
    /// With no tween it yields one frame; otherwise it waits for the tween only, not for the later
    /// tip effect or AnimationCompleted.
    /// </summary>
    public IEnumerator WaitUntilAnimationFinished()
    {
        if (m_tweener == null)
        {
            yield return null;
        }
        else
        {
            yield return m_tweener.WaitForCompletion();
        }
    }

    protected virtual void OnAnimationCompleted()
    {
        // StartCoroutine needs an active, enabled behaviour, so an inactive bar skips the tip
        // effect and the event.
        if (isActiveAndEnabled)
        {
            StartCoroutine(TipEffect());
        }
    }

    private IEnumerator TipEffect()
    {
        if (m_tip && m_tipFX != null)
        {
            foreach (var ps in m_tipFX)
            {
                ps.Stop();
            }
        }

        yield return new WaitForSeconds(m_tipEffectDuration);

        if (m_tip)
        {
            m_tip.SetActive(false);
        }
        
        AnimationCompleted?.Invoke();
    }
}
