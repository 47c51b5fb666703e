/*
 * Shows a Toggle's state by cross-fading two canvas groups, one for on and one for off. Swiping
 * left or right over an area also changes the toggle. Start sets the alphas instantly and
 * subscribes to value changes; later changes fade over 0.3 seconds with DOTween. OnEnable creates
 * fresh swipe recognizers and registers them with the gesture singleton, and OnDisable removes
 * them. Swipes change the state only through Toggle.isOn, so onValueChanged drives the fade.
 */
using DG.Tweening;
using DigitalRubyShared;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Toggle))]
public class ImageToggle : MonoBehaviour
{
    [SerializeField]
    private CanvasGroup m_onState;

    [SerializeField]
    private CanvasGroup m_offState;

    [SerializeField]
    private GameObject m_swipeArea;

    private Toggle m_toggle;
    private SwipeGestureRecognizer m_swipeLeftGestureRecognizer;
    private SwipeGestureRecognizer m_swipeRightGestureRecognizer;

    private Tweener m_onStateTweener;
    private Tweener m_offStateTweener;

    private void Start()
    {
        m_toggle = GetComponent<Toggle>();
        
        if (m_toggle != null)
        {
            // Instant, so the correct state shows without a fade on the first frame.
            RefreshToggle(m_toggle.isOn, true);
        }

        m_toggle.onValueChanged.AddListener(OnToggleChanged);
    }

    private void OnEnable()
    {
        m_swipeLeftGestureRecognizer = CreateSwipeGesture(SwipeGestureRecognizerDirection.Left, m_swipeArea,
            delegate(GestureRecognizer t)
            {
                // Acting only on Ended makes one finished swipe change the toggle once.
                if (t.State == GestureRecognizerState.Ended)
                {
                    OnSwipeLeft(t);
                }
            });
        FingersScript.Instance.AddGesture(m_swipeLeftGestureRecognizer);
        m_swipeRightGestureRecognizer = CreateSwipeGesture(SwipeGestureRecognizerDirection.Right, m_swipeArea,
            delegate(GestureRecognizer t)
            {
                if (t.State == GestureRecognizerState.Ended)
                {
                    OnSwipeRight(t);
                }
            });
        FingersScript.Instance.AddGesture(m_swipeRightGestureRecognizer);
    }

    private void OnToggleChanged(bool isOn)
    {
        RefreshToggle(isOn);
    }

    public void RefreshToggle(bool isOn, bool instant = false)
    {
        // Each group has its own tweener, so the two fades run and are cancelled independently.
        TweenObjectAlpha(ref m_onStateTweener, m_onState, isOn ? 1 : 0, instant);
        TweenObjectAlpha(ref m_offStateTweener, m_offState, isOn ? 0 : 1, instant);
    }

    private SwipeGestureRecognizer CreateSwipeGesture(SwipeGestureRecognizerDirection direction, GameObject context,
        GestureRecognizerStateUpdatedDelegate callback)
    {
        var gesture = new SwipeGestureRecognizer
        {
            Direction = direction,
        };

        gesture.StateUpdated += callback;
        gesture.DirectionThreshold = 1f;
        // Ties the gesture to touches over the swipe area.
        gesture.PlatformSpecificView = context;
        
        return gesture;
    }

    private void TweenObjectAlpha(ref Tweener tweener, CanvasGroup group, float value, bool instant = false)
    {
        // Kills the running fade first, so a quick re-toggle does not let an older fade finish
        // over the new target.
        if (tweener != null)
        {
            tweener.Kill();
        }

        if (instant)
        {
            group.alpha = value;
            return;
        }
        
        tweener = group.DOFade(value, 0.3f);
    }

    private void OnSwipeLeft(GestureRecognizer gesture)
    {
        // A left swipe only turns the toggle off and never turns it on.
        if (m_toggle.isOn)
        {
            m_toggle.isOn = false;
        }
    }

    private void OnSwipeRight(GestureRecognizer gesture)
    {
        // A right swipe only turns the toggle on.
        if (!m_toggle.isOn)
        {
            m_toggle.isOn = true;
        }
    }

    private void OnDisable()
    {
        if (FingersScript.HasInstance)
        {
            FingersScript.Instance.RemoveGesture(m_swipeLeftGestureRecognizer);
            FingersScript.Instance.RemoveGesture(m_swipeRightGestureRecognizer);
        }
    }
}
