/*
 * Animates a RectTransform between a shrunk and an expanded size and cross-fades two canvas
 * groups. The expand button opens the panel, and optionally any tap or click closes it. Expand and
 * Shrink stop any running transition and fire a before-event. They then run a coroutine that kills
 * pending tweens, fades out the old content while resizing with a back ease, and fades in the new
 * content. Only after that does it update isExpanded and fire the finished event.
 */
using System.Collections;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class ExpandablePanel : MonoBehaviour
{
    [SerializeField]
    private CanvasGroup shrinkContent;
    [SerializeField]
    private CanvasGroup expandedContent;
    [SerializeField]
    private Button expandButton;

    [SerializeField]
    private Vector2 shrinkedSizeDelta;
    [SerializeField]
    private Vector2 expandedSizeDelta;

    [SerializeField]
    private bool shrinkOnAnyTap = true;

    public UnityEvent OnBeforeExpand;
    public UnityEvent OnExpandFinished;
    public UnityEvent OnBeforeShrink;
    public UnityEvent OnShrinkFinished;

    private RectTransform rectTransform;
    private Coroutine sizeChanging;
    private bool isExpanded;

    public void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        // Awake forces the shrunk layout so what is shown matches isExpanded starting as false.
        rectTransform.sizeDelta = shrinkedSizeDelta;
        shrinkContent.alpha = 1;
        expandedContent.alpha = 0;

        expandButton.onClick.AddListener(Expand);
    }

    public void Update()
    {
        // isExpanded turns true only after the expand animation has finished, so taps during the
        // expansion do not shrink the panel.
        if (shrinkOnAnyTap && isExpanded)
        {
            // A mouse release or any touch ending counts as a tap, including one on the panel
            // itself.
            if (Input.GetMouseButtonUp(0) || (Input.touchCount > 0 && Input.touches.Any(t => t.phase == TouchPhase.Ended)))
            {
                Shrink();
            }
        }
    }

    public void Shrink()
    {
        // Stopping coroutines first keeps an unfinished Expanding from later setting isExpanded
        // and firing OnExpandFinished after a shrink has started.
        StopAllCoroutines();
        OnBeforeShrink.Invoke();
        StartCoroutine(Shrinking());
    }

    public void Expand()
    {
        StopAllCoroutines();
        OnBeforeExpand.Invoke();
        StartCoroutine(Expanding());
    }

    public void SetExpandedSizeDelta(Vector2 sizeDelta)
    {
        expandedSizeDelta = sizeDelta;
    }

    private IEnumerator Shrinking()
    {
        // Killing with complete set to true jumps any running tween to its end value, so the new
        // tweens start from a settled state.
        DOTween.Kill(rectTransform, true);
        DOTween.Kill(shrinkContent, true);
        DOTween.Kill(expandedContent, true);

        // This fade is not awaited, so the expanded content fades out while the resize runs.
        expandedContent.DOFade(0, 0.2f);
        yield return rectTransform.DOSizeDelta(shrinkedSizeDelta, 0.4f).SetEase(Ease.InOutBack).WaitForCompletion();
        yield return shrinkContent.DOFade(1, 0.2f).WaitForCompletion();

        isExpanded = false;
        OnShrinkFinished.Invoke();
    }

    private IEnumerator Expanding()
    {
        DOTween.Kill(rectTransform, true);
        DOTween.Kill(shrinkContent, true);
        DOTween.Kill(expandedContent, true);
        // Not yielded, so the shrunk content fades out alongside the resize.
        shrinkContent.DOFade(0, 0.2f).WaitForCompletion();
        yield return rectTransform.DOSizeDelta(expandedSizeDelta, 0.3f).SetEase(Ease.InOutBack).WaitForCompletion();
        yield return expandedContent.DOFade(1, 0.1f).WaitForCompletion();

        isExpanded = true;
        OnExpandFinished.Invoke();
    }
}
