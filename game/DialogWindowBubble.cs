/*
 * Speech bubble that plays show and hide animations with sounds and reveals its text character by
 * character. Show restarts the reveal coroutine, which waits for the show animation to end before
 * tweening TextMeshPro's visible character count. Hide and StopAnimatingText complete any running
 * reveal, so the full text appears at once.
 */
using AM.AudioSystem;
using AM.LocaleSystem;
using AM.Utils;
using DG.Tweening;
using System.Collections;
using TMPro;
using UnityEngine;

[RequireComponent(typeof(SingleAnimPlayer))]
public class DialogWindowBubble : MonoBehaviour
{
    public TextMeshProUGUI m_textMesh;
    [SerializeField] private AudioSample m_showSound;
    [SerializeField] private AudioSample m_hideSound;
    /// <summary>
    /// Characters revealed per second, at a linear pace. With the default of 50, a 100-character
    /// text takes 2 seconds.
    /// </summary>
    [SerializeField] public float m_textSpeed = 50f;
    private SingleAnimPlayer m_animPlayer;
    private bool m_isVisible;

    public bool IsAnimating => m_animPlayer.IsAnimating;

    public bool IsVisible => m_isVisible;

    private const string c_showAnimName = "Base Layer.Show";
    private const string c_hideAnimname = "Base Layer.Hide";
    private Tweener m_textAnimation;

    private void Awake()
    {
        m_animPlayer = GetComponent<SingleAnimPlayer>();
    }

    public void Show(LocaleString text)
    {
        StopAllCoroutines();
        // The show animation and sound play only when the bubble goes from hidden to visible. An
        // already visible bubble just swaps its text.
        if (!IsVisible)
        {
            m_animPlayer.PlayAnimation(c_showAnimName, null);
            AudioManager.PlayOnce(m_showSound);
        }
        m_isVisible = true;
        StartCoroutine(ShowText(text));
    }

    /// <summary>
    /// Coroutine for animating text in bubble.
    /// </summary>
    private IEnumerator ShowText(LocaleString text)
    {
        // Without a text mesh the coroutine does nothing, but Show has still marked the bubble
        // visible.
        if(m_textMesh != null)
        {
            // Stop text animation
            StopAnimatingText();
            
            text.Resolve();
            
            // Hide all characters and set text
            m_textMesh.maxVisibleCharacters = 0;
            m_textMesh.SetText(text);

            // Wait for animations
            while (IsAnimating) { yield return null; }

            // Animation time from text length and text speed.
            float animTime = ((float)text.text.Length) / m_textSpeed;

            // Animate number of visible characters
            m_textAnimation = DOTween.To(
                () => m_textMesh.maxVisibleCharacters,
                x => m_textMesh.maxVisibleCharacters = x,
                text.text.Length,
                animTime
            )
            .SetEase(Ease.Linear);
        }
    }

    public void Hide()
    {
        if ( IsVisible )
        {
            m_animPlayer.PlayAnimation(c_hideAnimname, null);
            AudioManager.PlayOnce(m_hideSound);
        }
        m_isVisible = false;
        StopAnimatingText();
    }

    public bool IsAnimatingText()
    {
        return m_textAnimation != null && m_textAnimation.IsPlaying();
    }

    /// <summary>
    /// Completes text animation, if any.
    /// </summary>
    public void StopAnimatingText()
    {
        if (m_textAnimation != null)
        {
            // Complete jumps the tween to its end, which leaves every character visible. Clearing
            // the reference makes IsAnimatingText return false.
            m_textAnimation.Complete();
            m_textAnimation = null;
        }
    }
}
