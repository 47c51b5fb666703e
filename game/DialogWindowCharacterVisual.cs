/*
 * One emotion image of a dialog character, which fades its alpha in and out and tints its color
 * between front and back. Color tweens keep the image's current alpha and last the parent
 * character's BackScaleTime. This lets a tint run alongside a fade and keeps the tint in step with
 * the scale change.
 */
using Utils;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class DialogWindowCharacterVisual : MonoBehaviour
{
    /// <summary>
    /// Class representing actual visual (kinda sprite) of the character.
    /// </summary>
    [SerializeField] private float m_fadeTime = 0.2f;
    [SerializeField] private DialogWindowEnums.Emotions m_emotion;
    [SerializeField] private Color m_backColor = Color.grey;
    [SerializeField] private Color m_frontColor = Color.white;
    /// <summary>
    /// Starts true, so a ChangeColorToFront before any back call does nothing. A tween runs only
    /// when this state flips.
    /// </summary>
    private bool               m_frontColorActive = true;
    private Image              m_image;
    private DialogWindowCharacter   m_dialogWindowCharacter;

    public DialogWindowEnums.Emotions Emotion => m_emotion;
    
    private void Awake()
    {
        m_image = GetComponent<Image>();
        m_dialogWindowCharacter = GetComponentInParent<DialogWindowCharacter>();
    }

    public void FadeIn()
    {
        // Killing tweens on the image first stops any pending FadeOut, whose completion would
        // otherwise disable the image after it has faded back in.
        m_image.DOKill();
        Helpers.SetEnabled(m_image, true);
        m_image.DOFade(1, m_fadeTime).SetEase(Ease.Linear);
    }

    public void FadeOut()
    {
        m_image.DOFade(0, m_fadeTime).SetEase(Ease.Linear).OnComplete(()=> { Helpers.SetEnabled(m_image, false); });
    }

    public void ChangeColorToBack()
    {
        if (m_frontColorActive)
            TweenColorTo(m_backColor);
        m_frontColorActive = false;
    }

    public void ChangeColorToFront()
    {
        if (!m_frontColorActive)
            TweenColorTo(m_frontColor);
        m_frontColorActive = true;
    }

    private void TweenColorTo(Color finalColor)
    {
        DOTween.To(() => m_image.color, 
                  c => m_image.color = new Color(c.r, c.g, c.b, m_image.color.a), 
                  finalColor, 
                  m_dialogWindowCharacter.BackScaleTime)
            .SetEase(Ease.Linear);
    }
}
