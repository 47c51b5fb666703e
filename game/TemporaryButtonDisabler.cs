/*
 * Makes the sibling Button non-interactable for a real-time interval after every click, blocking
 * repeated presses. The click listener is added on enable and removed on disable.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class TemporaryButtonDisabler : MonoBehaviour
{
    [SerializeField, Tooltip("Disable time in seconds.")]
    float m_disableTime = 1.0f;

    Button m_button;

    bool m_isTemporarilyDisabled;

    void OnEnable()
    {
        m_button = GetComponent<Button>();
        if (m_button != null)
        {
            m_button.onClick.AddListener(TemporaryDisableOnClick);
        }
    }

    void OnDisable()
    {
        if (m_button != null)
        {
            m_button.onClick.RemoveListener(TemporaryDisableOnClick);
            // If the object is deactivated during the wait, its coroutine stops, so the button is
            // restored here rather than left non-interactable.
            if (m_isTemporarilyDisabled)
            {
                m_isTemporarilyDisabled = false;
                m_button.interactable = true;
            }
        }
    }

    void TemporaryDisableOnClick()
    {
        StartCoroutine(TemporaryDisableCoroutine());
    }

    IEnumerator TemporaryDisableCoroutine()
    {
        // A time of zero or less leaves the button untouched.
        if (m_button == null || m_disableTime <= 0f)
            yield break;

        m_isTemporarilyDisabled = true;
        m_button.interactable = false;
        // Realtime waiting keeps Time.timeScale, including a pause, from stretching the interval.
        yield return new WaitForSecondsRealtime(m_disableTime);
        m_button.interactable = true;
        m_isTemporarilyDisabled = false;
    }
}
