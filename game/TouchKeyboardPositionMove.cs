/*
 * Moves this RectTransform up by a fraction of the enclosing canvas height while the on-screen
 * keyboard is visible, and tweens it back when the keyboard hides. Start records the resting
 * position and the offset. It then starts a coroutine that polls keyboard visibility every 0.1
 * seconds and tweens only when the visibility changes.
 */
using System.Collections;
using System.Linq;
using DG.Tweening;
using Sirenix.OdinInspector;
using Unity.Linq;
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class TouchKeyboardPositionMove : MonoBehaviour
{
    /// <summary>
    /// Fraction of the canvas height used as the upward shift. For example, 0.5 on a canvas 800
    /// units high gives an offset of 400.
    /// </summary>
    [SerializeField, Range(0, 1)]
	private float m_canvasHeight = 0.5f;
    [SerializeField]
    private Ease m_easeType = Ease.InOutSine;
    [SerializeField]
    private float m_easeTime = 0.15f;
    
    private Vector2 m_originalPosition = Vector2.zero;
    private Vector2 m_hideOffset = Vector2.zero;
    private Tweener m_tweener;
    
    private bool m_screenKeyboardVisible;
    private RectTransform m_rectTransform;


	private void Start()
    {
        m_rectTransform = GetComponent<RectTransform>();
        m_originalPosition = m_rectTransform.anchoredPosition;
        
        // Finds the nearest Canvas on this object or its ancestors. If none exists the result is
        // null, and the next line throws.
        var canvas = gameObject.AncestorsAndSelf().OfComponent<Canvas>().FirstOrDefault();
        m_hideOffset = new Vector2(0, canvas.GetComponent<RectTransform>().rect.height * m_canvasHeight);

        StartCoroutine(KeyboardListenerCoroutine());
	}

	private IEnumerator KeyboardListenerCoroutine()
	{
		while (true)
		{
			HandleKeyboardState(TouchScreenKeyboard.visible);
			yield return new WaitForSeconds(0.1f);
		}
	}

	private void HandleKeyboardState(bool visible)
	{
		// Acting only on a change keeps the polling loop from restarting the same tween every 0.1
		// seconds.
		if (visible == m_screenKeyboardVisible)
			return;

		UpdateElementPosition(visible);
		m_screenKeyboardVisible = visible;
	}

	private void UpdateElementPosition(bool keyboardShow)
	{
		// Останавливаем предыдущую анимацию
		if (m_tweener != null)
			m_tweener.Kill();

		if (keyboardShow)
			m_tweener = m_rectTransform.DOAnchorPos(m_originalPosition + m_hideOffset, m_easeTime).SetEase(m_easeType);
		else
			m_tweener = m_rectTransform.DOAnchorPos(m_originalPosition, m_easeTime).SetEase(m_easeType);
	}

	/// <summary>
	/// Inspector buttons that move the element without updating m_screenKeyboardVisible. The
	/// polling loop therefore moves it again only when the real keyboard state next changes.
	/// </summary>
	[Button]
	private void ShowKeyboard()
	{
		UpdateElementPosition(true);
		TouchScreenKeyboard.Open("", TouchScreenKeyboardType.Default, false);
	}

	[Button]
	private void HideKeyboard()
	{
		UpdateElementPosition(false);
	}
}
