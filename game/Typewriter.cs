/*
 * On each enable, reveals text one character at a time by tweening TextMeshPro's visible character
 * count from zero up to the length of the localized text.
 */
using AM.LocaleSystem;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(LocaleText))]
[RequireComponent(typeof(TMPro.TextMeshProUGUI))]
public class Typewriter : MonoBehaviour
{
    [SerializeField]
    private float m_textSpeed = 50;

    [SerializeField]
    private float m_delay = 0f;

    void OnEnable()
    {
        var label = GetComponent<TMPro.TextMeshProUGUI>();
        if (label == null)
            return;

        var text = GetComponent<LocaleText>();
        if (text == null)
            return;

        int charCount = text.text.Length;
        label.maxVisibleCharacters = 0;
        // m_textSpeed is characters per second after the delay, so 100 characters at a speed of 50
        // take two seconds to reveal.
        float time = charCount / m_textSpeed;
        DOTween.To(() => label.maxVisibleCharacters, x => label.maxVisibleCharacters = x, charCount, time).SetEase(Ease.Linear).SetDelay(m_delay);
    }
}
