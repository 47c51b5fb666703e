/*
 * Positions this RectTransform as a scrollbar handle by pinning its anchors to the scrollbar value
 * along the scrollbar's axis. Awake works out the axis and inversion from the scrollbar direction
 * and finds an optional CanvasGroup or Image. Start applies the current value and subscribes to
 * value changes. With hideWhenNotUsed set, each value change fades the handle in and restarts a
 * timer. The timer fades the handle out after hideAfterTime seconds without use, using the
 * CanvasGroup in preference to the Image.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class UnscaledScrollbarHandle : MonoBehaviour
{
    [SerializeField]
    private Scrollbar scrollbar = null;

    [SerializeField]
    private float hideAfterTime = 2f;

    [SerializeField]
    private bool hideWhenNotUsed = false;

    [SerializeField]
    private float fadeAnimationTime = 0.5f;

    private RectTransform rectTransform = null;
    private float initialHeight = 0;
    private float initialWidth = 0;
    private bool horizontal = false;
    private bool vertical = false;
    /// <summary>
    /// When set, value v is mapped to 1 - v. For example, TopToBottom at 0.25 places the handle at
    /// 0.75.
    /// </summary>
    private bool inverted = false;
    private Image image = null;
    private CanvasGroup canvasGroup = null;
    private Coroutine hideCoroutine = null;
    private Tweener showTweener = null;

    public void Awake()
    {
        rectTransform = GetComponent<RectTransform>();

        if (scrollbar.direction == Scrollbar.Direction.BottomToTop)
        {
            vertical = true;
        }
        else if (scrollbar.direction == Scrollbar.Direction.TopToBottom)
        {
            vertical = true;
            inverted = true;
        }
        else if (scrollbar.direction == Scrollbar.Direction.LeftToRight)
        {
            horizontal = true;
        }
        else if (scrollbar.direction == Scrollbar.Direction.RightToLeft)
        {
            horizontal = true;
            inverted = true;
        }

        image = GetComponent<Image>();
        canvasGroup = GetComponent<CanvasGroup>();
    }

    public void Start()
    {
        // Applying the current value before subscribing lines the handle up even if no change ever
        // fires.
        OnValueChange(scrollbar.value);
        scrollbar.onValueChanged.AddListener(OnValueChange);
        // Starts the first countdown, so an unused handle fades out after hideAfterTime.
        if (hideWhenNotUsed && hideCoroutine == null)
        {
            hideCoroutine = StartCoroutine(HideAfterTimeCoroutine());
        }
    }

    private void OnValueChange(float value)
    {
        if (hideWhenNotUsed)
        {
            if (hideCoroutine != null)
            {
                // Stopping the running countdown and starting a new one restarts the inactivity
                // timer on every value change.
                StopCoroutine(hideCoroutine);
                hideCoroutine = null;
            }
            ShowIfNeeded();
            hideCoroutine = StartCoroutine(HideAfterTimeCoroutine());
        }

        if (inverted)
            value = -value + 1;

        if (vertical)
        {
            // Anchor min and max are both set to the value on the scrolling axis. The offset
            // height * (0.5 - v) moves the handle down half its height at v = 1, up half at v = 0,
            // and not at all at 0.5.
            rectTransform.anchorMax = new Vector2(rectTransform.anchorMax.x, value);
            rectTransform.anchorMin = new Vector2(rectTransform.anchorMax.x, value);
            rectTransform.anchoredPosition = new Vector2(0, rectTransform.rect.height * (-value + 0.5f));
        }
        if (horizontal)
        {
            rectTransform.anchorMax = new Vector2(value, rectTransform.anchorMax.y);
            rectTransform.anchorMin = new Vector2(value, rectTransform.anchorMax.y);
            rectTransform.anchoredPosition = new Vector2(rectTransform.rect.width * (-value + 0.5f), 0);
        }
    }

    private IEnumerator HideAfterTimeCoroutine()
    {
        yield return new WaitForSeconds(hideAfterTime);

        if (canvasGroup != null)
        {
            // The fade to zero is awaited, so the coroutine ends only once it completes.
            yield return canvasGroup.DOFade(0, fadeAnimationTime).WaitForCompletion();
        }
        else if (image != null)
        {
            yield return image.DOFade(0, fadeAnimationTime).WaitForCompletion();
        }
    }

    private void ShowIfNeeded()
    {
        // Skips a fade-in tweener that is still playing, so rapid value changes do not restart it.
        if ((showTweener == null || !showTweener.IsPlaying()))
        {
            if (canvasGroup != null)
            {
                // Alpha of 0.98 or above counts as shown. Killing the tweens on the target stops a
                // fade-out that is in progress before fading back to 1.
                if (canvasGroup.alpha < 0.98f)
                {
                    DG.Tweening.DOTween.Kill(canvasGroup);
                    showTweener = canvasGroup.DOFade(1, fadeAnimationTime);
                }
            }
            else if (image != null && image.color.a < 0.98f)
            {
                DG.Tweening.DOTween.Kill(image);
                showTweener = image.DOFade(1, fadeAnimationTime);
            }
        }
    }
}
