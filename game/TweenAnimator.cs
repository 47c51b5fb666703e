/*
 * Builds one DOTween tweener on a sibling component from inspector settings and plays it. For
 * Transform motion it can add two extra phase-shifted tweens to make the motion irregular. Play
 * first clears earlier tweens through Stop, then picks a component by m_component and a shortcut
 * by the m_action string, then applies relation, time, ease and loop settings. When the loop type
 * is RestartWithDelay with a loop count other than 1 and a non-zero delay, the tweener is nested
 * in a Sequence that owns the looping, delay and offset instead. Progress, Animating and
 * WaitForAnimationComplete read the sequence when it exists and the tweener otherwise.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;

public class TweenAnimator : MonoBehaviour, IPlayable
{
    [Header("General")]
    [SerializeField] private bool m_autoStart = true;
    /// <summary>
    /// Used only to split the randomized swing among the base tween and its two side tweens; 0
    /// gives the side tweens no swing at all.
    /// </summary>
    [SerializeField] [Range(0.0f, 1.0f)] private float m_randomizeFactor = 0.5f;

    [Header("Animation")]
    [SerializeField] private ComponentType m_component;
    /// <summary>
    /// Case-sensitive name matched by the switch in the overload for the chosen component; a name
    /// that overload doesn't list makes Play return without animating.
    /// </summary>
    [SerializeField] private string m_action;

    [Header("Value")]
    [SerializeField] private bool m_randomize;
    [SerializeField] private bool m_from;
    /// <summary>
    /// Only the value field matching the action's kind is read: Fade and FillAmount use the float,
    /// colour actions the Color, Transform actions the Vector3, LayoutElement and RectTransform
    /// actions the Vector2, and Text the string.
    /// </summary>
    [SerializeField] private float m_valueFloat;
    [SerializeField] private Color m_valueColor;
    [SerializeField] private Vector3 m_valueVector3;
    [SerializeField] private Vector2 m_valueVector2;
    [SerializeField] private string m_valueString;
    [SerializeField] private bool m_relative;
    /// <summary>
    /// Plays two roles: a start delay on a plain tweener, or, under a sequence, the interval
    /// appended after each pass.
    /// </summary>
    [SerializeField] private float m_delay;
    /// <summary>
    /// Position in seconds that the tween or sequence jumps to when it starts; 0 skips the jump on
    /// a plain tweener.
    /// </summary>
    [SerializeField] private float m_timeOffset;

    [Header("Time options")]
    [SerializeField] private float m_duration = 1.0f;
    [SerializeField] private AnimationCurve m_animationCurve = new AnimationCurve();

    [Header("Animation type options")]
    [SerializeField] private EaseType m_easeType;
    [SerializeField] private Ease m_ease;

    [Header("Loop options")]
    [SerializeField] private int m_loopCount = 1;
    [SerializeField] private CustomLoopType m_loopType = CustomLoopType.Yoyo;

    /// <summary>
    /// Maps each action name to the kind of value it takes; the TryGetTweener overloads switch on
    /// the same strings, and the default comparer makes lookups case-sensitive.
    /// </summary>
    public static readonly IDictionary<string, EaseValueType> ActionTypeValue = new Dictionary<string, EaseValueType>
    {
        { "Color",                  EaseValueType.Color   },
        { "Fade",                   EaseValueType.Float   },
        { "BlendableColor",         EaseValueType.Color   },
        { "Move",                   EaseValueType.Vector3 },
        { "LocalMove",              EaseValueType.Vector3 },
        { "Rotate",                 EaseValueType.Vector3 },
        { "LocalRotate",            EaseValueType.Vector3 },
        { "Scale",                  EaseValueType.Vector3 },
        { "BlendableMoveBy",        EaseValueType.Vector3 },
        { "BlendableLocalMoveBy",   EaseValueType.Vector3 },
        { "BlendableRotateBy",      EaseValueType.Vector3 },
        { "BlendableLocalRotateBy", EaseValueType.Vector3 },
        { "BlendableScaleBy",       EaseValueType.Vector3 },
        { "FillAmount",             EaseValueType.Float   },
        { "FlexibleSize",           EaseValueType.Vector2 },
        { "MinSize",                EaseValueType.Vector2 },
        { "PreferredSize",          EaseValueType.Vector2 },
        { "AnchorMax",              EaseValueType.Vector2 },
        { "AnchorMin",              EaseValueType.Vector2 },
        { "AnchorPos",              EaseValueType.Vector2 },
        { "Pivot",                  EaseValueType.Vector2 },
        { "SizeDelta",              EaseValueType.Vector2 },
        { "Text",                   EaseValueType.String  }
    };

    /// <summary>
    /// Main tweener; null before Play, after Stop, and when Play found no matching component
    /// action.
    /// </summary>
    private Tweener m_currentAnimation;
    /// <summary>
    /// Holds the side tweens only for randomized blendable Transform actions; it is empty for other
    /// actions when randomization is allowed and null when it isn't.
    /// </summary>
    private List<Tweener> m_randomizeAnimations;
    /// <summary>
    /// Non-null only while the RestartWithDelay wrapper is in use.
    /// </summary>
    private Sequence m_sequence;

    public event Action AnimationComplete;
    public event Action AnimationStepComplete;
    /// <summary>
    /// While a sequence exists, its state is the one that matters, because the tweener is nested
    /// inside it. A tween killed on completion is no longer active, and no longer animating.
    /// </summary>
    public bool Animating => m_sequence != null
        ? m_sequence.IsActive() && !m_sequence.IsComplete()
        : m_currentAnimation != null && m_currentAnimation.IsActive() && !m_currentAnimation.IsComplete();
    /// <summary>
    /// Needs both the inspector flag and a setup that supports it, which means a Transform with any
    /// loop type but RestartWithDelay.
    /// </summary>
    private bool Randomize => CanRandomize() && m_randomize;
    /// <summary>
    /// Example: RestartWithDelay, 3 loops and delay 0.5 give true; with 1 loop or a zero delay the
    /// plain tweener handles everything itself.
    /// </summary>
    private bool IsSequenceRequired => m_loopType == CustomLoopType.RestartWithDelay && m_loopCount != 1 && m_delay != 0.0f;

    public float Progress
    {
        get
        {
            // fullPosition counts across all loops, so with a 1 s duration it can exceed 1.
            if (m_sequence != null)
                return m_sequence.fullPosition;
            return m_currentAnimation != null ? m_currentAnimation.fullPosition : 0.0f;
        }
        set
        {
            if (m_sequence != null)
            {
                // A sequence never coexists with side tweens, since CanRandomize rejects
                // RestartWithDelay, so setting the sequence alone is enough.
                m_sequence.fullPosition = value;
            }
            else if (m_currentAnimation != null)
            {
                m_currentAnimation.fullPosition = value;
                // Side tweens get the same position as the main tweener, which replaces the random
                // starting points they were given when built.
                for (int i = 0, imax = m_randomizeAnimations?.Count ?? 0; i < imax; ++i)
                    m_randomizeAnimations[i].fullPosition = value;
            }
        }
    }

    private void Start()
    {
        // Starts on the first frame when m_autoStart is set; otherwise a caller must call Play.
        if (m_autoStart)
            Play();
    }

    /// <summary>
    /// Coroutine that waits until the current sequence or tweener completes; it ends at once when
    /// nothing has been played.
    /// </summary>
    public System.Collections.IEnumerator WaitForAnimationComplete()
    {
        if (m_sequence != null)
            yield return m_sequence.WaitForCompletion();
        else if (m_currentAnimation != null)
            yield return m_currentAnimation.WaitForCompletion();
    }

    public void Play()
    {
        // Tweens of an earlier Play that still run are ended first, so they don't fight the new ones.
        Stop();
        // The out arguments write straight into the fields, so on failure both stay null and Play
        // returns with nothing animating.
        if (!TryGetTweener(m_component, out m_currentAnimation, out m_randomizeAnimations, Randomize))
            return;

        ApplyRelationOptions(m_currentAnimation);
        ApplyTimeOptions(m_currentAnimation);
        ApplyAnimationTypeOptions(m_currentAnimation);
        ApplyLoopOptions(m_currentAnimation);

        // Side tweens get relation, ease and loop options but no time options, so neither the
        // delay nor the offset overrides the random points they were sent to.
        if (CanRandomize() && m_randomize)
        {
            for (int i = 0; i < m_randomizeAnimations.Count; i++)
            {
                ApplyRelationOptions(m_randomizeAnimations[i]);
                ApplyAnimationTypeOptions(m_randomizeAnimations[i]);
                ApplyLoopOptions(m_randomizeAnimations[i]);
            }
        }
        if (IsSequenceRequired)
        {
            // Paused so it doesn't advance on its own; from here the sequence drives it.
            m_currentAnimation.Pause();
            m_sequence = DOTween.Sequence();
            m_sequence.Append(m_currentAnimation);
            // Example: duration 1, delay 0.5 and 3 loops give three passes of 1.5 s, 4.5 s in all.
            m_sequence.AppendInterval(m_delay);
            m_sequence.SetLoops(m_loopCount);
            // The offset applies to the whole sequence, so a value larger than the duration lands
            // inside the delay interval.
            m_sequence.Goto(m_timeOffset, true);
            m_sequence.Play();
        }
        // The completion handler goes on the outermost object, because a tweener nested in a
        // sequence is run by that sequence.
        if (IsSequenceRequired)
            m_sequence.OnComplete(OnAnimationComplete);
        else
            m_currentAnimation.OnComplete(OnAnimationComplete);
    }
    
    public void Stop()
    {
        // Kill(true) completes each tween before killing it, leaving targets at their end values.
        // Killing the sequence also kills the tweener nested in it, so the tweener is killed
        // separately only when there is no sequence.
        m_sequence?.Kill(true);
        if (m_currentAnimation != null && m_sequence == null)
            m_currentAnimation.Kill(true);
        if (m_randomizeAnimations != null)
            for (var i = 0; i < m_randomizeAnimations.Count; i++)
                m_randomizeAnimations[i].Kill(true);
        // Clearing the fields makes Animating false and Progress 0 until the next Play.
        m_sequence = null;
        m_currentAnimation = null;
        m_randomizeAnimations = null;
    }

    public bool CanRandomize()
    {
        // Checked first so side tweens never have to live inside a sequence.
        if (m_loopType == CustomLoopType.RestartWithDelay)
            return false;
        // Only Transform supports side tweens; RectTransform and any unlisted type fall through to
        // false.
        switch (m_component)
        {
            case ComponentType.CanvasGroup: case ComponentType.Image: case ComponentType.LayoutElement:
            case ComponentType.SpriteRenderer: case ComponentType.Text:
                return false;
            case ComponentType.Transform:
                return true;
        }
        return false;
    }
    
    private void ApplyRelationOptions(Tweener tweener)
    {
        // From makes the tween run from the configured value to the current one; otherwise
        // SetRelative treats the value as an offset from the start when m_relative is set.
        if (m_from)
            tweener.From(m_relative);
        else
            tweener.SetRelative(m_relative);
    }
    
    private void ApplyLoopOptions(Tweener tweener)
    {
        // Under a sequence the loops belong to the sequence, so looping the tweener as well would
        // repeat each pass inside every loop.
        if (m_loopCount == 1 || IsSequenceRequired)
            return;
        // The cast reuses the CustomLoopType value as DOTween's LoopType.
        tweener.SetLoops(m_loopCount, (LoopType)m_loopType);
    }
    
    private void ApplyAnimationTypeOptions(Tweener tweener)
    {
        // Any other EaseType leaves the ease the tweener was created with.
        if (m_easeType == EaseType.Ease)
            tweener.SetEase(m_ease);
        else if (m_easeType == EaseType.Curve)
            tweener.SetEase(m_animationCurve);
    }
    
    private void ApplyTimeOptions(Tweener tweener)
    {
        // Under a sequence the delay becomes the appended interval and the offset goes to the
        // sequence, so applying them here too would count them twice.
        if (IsSequenceRequired)
            return;
        if (m_delay != 0.0f)
            tweener.SetDelay(m_delay);
        if (m_timeOffset != 0.0f)
            tweener.Goto(m_timeOffset, true);
    }

    private bool TryGetTweener(ComponentType component, out Tweener tweener, out List<Tweener> randomizeTweeners, bool randomize = false)
    {
        tweener = null;
        randomizeTweeners = null;
        // Fetches the component with GetComponent and hands it to the overload for that type; an
        // unlisted ComponentType returns false with null outputs.
        switch (component)
        {
            case ComponentType.CanvasGroup:
                return TryGetTweener(GetComponent<CanvasGroup>(), m_action, out tweener, out randomizeTweeners, randomize);
            case ComponentType.Image:
                return TryGetTweener(GetComponent<Image>(), m_action, out tweener, out randomizeTweeners, randomize);
            case ComponentType.LayoutElement:
                return TryGetTweener(GetComponent<LayoutElement>(), m_action, out tweener, out randomizeTweeners, randomize);
            case ComponentType.SpriteRenderer:
                return TryGetTweener(GetComponent<SpriteRenderer>(), m_action, out tweener, out randomizeTweeners, randomize);
            case ComponentType.Transform:
                return TryGetTweener(GetComponent<Transform>(), m_action, out tweener, out randomizeTweeners, randomize);
            case ComponentType.RectTransform:
                return TryGetTweener(GetComponent<RectTransform>(), m_action, out tweener, out randomizeTweeners, randomize);
            case ComponentType.Text:
                return TryGetTweener(GetComponent<Text>(), m_action, out tweener, out randomizeTweeners, randomize);
        }
        return false;
    }

#region OfComponentType
    private bool TryGetTweener(Text text, string action, out Tweener tweener, out List<Tweener> randomizeTweeners, bool randomize = false)
    {
        tweener = null;
        // Each overload builds a tweener for the action names it knows and returns false for any
        // other; the side-tween list is created whenever randomize is set, even if nothing is
        // added to it.
        randomizeTweeners = randomize ? new List<Tweener>() : null;
        switch (action)
        {
                case "BlendableColor": tweener = text.DOBlendableColor(m_valueColor, m_duration); return true;
                case "Color": tweener = text.DOColor(m_valueColor, m_duration); return true;
                case "Fade": tweener = text.DOFade(m_valueFloat, m_duration); return true;
                case "Text": tweener = text.DOText(m_valueString, m_duration); return true;
        }
        return false;
    }
    private bool TryGetTweener(RectTransform rectTransform, string action, out Tweener tweener, out List<Tweener> randomizeTweeners, bool randomize = false)
    {
        tweener = null;
        randomizeTweeners = randomize ? new List<Tweener>() : null;
        switch (action)
        {
                case "AnchorMax": tweener = rectTransform.DOAnchorMax(m_valueVector2, m_duration); return true;
                case "AnchorMin": tweener = rectTransform.DOAnchorMin(m_valueVector2, m_duration); return true;
                case "AnchorPos": tweener = rectTransform.DOAnchorPos(m_valueVector2, m_duration); return true;
                case "Pivot": tweener = rectTransform.DOPivot(m_valueVector2, m_duration); return true;
                case "SizeDelta": tweener = rectTransform.DOSizeDelta(m_valueVector2, m_duration); return true;
        }
        return false;
    }

    private void RandomizeTweeners(Tweener baseTweener, List<Tweener> randomizeTweeners, ComponentType component, EaseValueType valueType)
    {
        // For any factor a1 + a2 + a3 = 1/2, so the three swings add up to a quarter of the value.
        // Example with f = 0.5: a1 = 1 / (2 · 1.75) = 0.286, a2 = 0.143, a3 = 0.071.
        float amplitudeMultiplier1 = 1f / (2.0f * (1.0f + m_randomizeFactor + m_randomizeFactor * m_randomizeFactor));
        float amplitudeMultiplier2 = amplitudeMultiplier1 * m_randomizeFactor;
        float amplitudeMultiplier3 = amplitudeMultiplier2 * m_randomizeFactor;
        switch (valueType)
        {
            case EaseValueType.Vector3:
                RandomizeVector3Tweeners(baseTweener, randomizeTweeners, amplitudeMultiplier1, amplitudeMultiplier2, amplitudeMultiplier3);
                break;
            case EaseValueType.String:
            case EaseValueType.Float:
            // Only Vector3 values are handled; other kinds log a message and leave the tweens as
            // they were built.
            default:
                Debug.Log("Randomization not implemented for this value type");
                break;
        }
    }

    /// <summary>
    /// Each tween swings from -x to +x, where x = value/2 · amplitude. With value 1 and f = 0.5,
    /// the base tween runs from −0.143 to 0.143. The two side tweens run at half and a third
    /// of the duration and start at random points. Together they give irregular, non-repeating
    /// motion. Callers must have added exactly two side tweens.
    /// </summary>
    private void RandomizeVector3Tweeners(Tweener baseTweener, List<Tweener> randomizeTweeners, float amplitudeMultiplier1, float amplitudeMultiplier2, float amplitudeMultiplier3)
    {
        baseTweener.ChangeStartValue(-Vector3.Lerp(Vector3.zero, m_valueVector3 / 2, amplitudeMultiplier1));
        baseTweener.ChangeEndValue    (Vector3.Lerp(Vector3.zero, m_valueVector3 / 2, amplitudeMultiplier1));
        randomizeTweeners[0].ChangeStartValue(-Vector3.Lerp(Vector3.zero, m_valueVector3 / 2, amplitudeMultiplier2));
        randomizeTweeners[0].ChangeEndValue    (Vector3.Lerp(Vector3.zero, m_valueVector3 / 2, amplitudeMultiplier2));
        // Random.Range(0, 1) times duration/2 picks any point within this tween's own half-length
        // pass; the next side tween does the same with a third.
        randomizeTweeners[0].Goto(m_duration * UnityEngine.Random.Range(0.0f, 1.0f) / 2.0f, true);
        randomizeTweeners[1].ChangeStartValue(-Vector3.Lerp(Vector3.zero, m_valueVector3 / 2, amplitudeMultiplier3));
        randomizeTweeners[1].ChangeEndValue    (Vector3.Lerp(Vector3.zero, m_valueVector3 / 2, amplitudeMultiplier3));
        randomizeTweeners[1].Goto(m_duration * UnityEngine.Random.Range(0.0f, 1.0f) / 3.0f, true);
    }

    private bool TryGetTweener(Transform transform, string action, out Tweener tweener, out List<Tweener> randomizeTweeners, bool randomize = false)
    {
        tweener = null;
        randomizeTweeners = randomize ? new List<Tweener>() : null;
        switch (action)
        {
            case "BlendableScaleBy":
                tweener = transform.DOBlendableScaleBy(m_valueVector3, m_duration);
                // Only the blendable "By" actions get side tweens, because blendable tweens on one
                // Transform add together rather than override each other. RandomizeTweeners then
                // swaps all three ranges for symmetric swings.
                if (m_randomize && CanRandomize())
                {
                    randomizeTweeners.Add(transform.DOBlendableScaleBy(m_valueVector3, m_duration / 2.0f));
                    randomizeTweeners.Add(transform.DOBlendableScaleBy(m_valueVector3, m_duration / 3.0f));
                    RandomizeTweeners(tweener, randomizeTweeners, m_component, EaseValueType.Vector3);
                }
                return true;
            case "BlendableLocalMoveBy":
                tweener = transform.DOBlendableLocalMoveBy(m_valueVector3, m_duration);
                if (m_randomize && CanRandomize())
                {
                    randomizeTweeners.Add(transform.DOBlendableLocalMoveBy(m_valueVector3, m_duration / 2.0f));
                    randomizeTweeners.Add(transform.DOBlendableLocalMoveBy(m_valueVector3, m_duration / 3.0f));
                    RandomizeTweeners(tweener, randomizeTweeners, m_component, EaseValueType.Vector3);
                }
                return true;
            case "BlendableLocalRotateBy":
                tweener = transform.DOBlendableLocalRotateBy(m_valueVector3, m_duration);
                if (m_randomize && CanRandomize())
                {
                    randomizeTweeners.Add(transform.DOBlendableLocalRotateBy(m_valueVector3, m_duration / 2.0f));
                    randomizeTweeners.Add(transform.DOBlendableLocalRotateBy(m_valueVector3, m_duration / 3.0f));
                    RandomizeTweeners(tweener, randomizeTweeners, m_component, EaseValueType.Vector3);
                }
                return true;
            case "BlendableMoveBy":
                tweener = transform.DOBlendableMoveBy(m_valueVector3, m_duration);
                if (m_randomize && CanRandomize())
                {
                    randomizeTweeners.Add(transform.DOBlendableMoveBy(m_valueVector3, m_duration / 2.0f));
                    randomizeTweeners.Add(transform.DOBlendableMoveBy(m_valueVector3, m_duration / 3.0f));
                    RandomizeTweeners(tweener, randomizeTweeners, m_component, EaseValueType.Vector3);
                }
                return true;
            case "BlendableRotateBy":
                tweener = transform.DOBlendableRotateBy(m_valueVector3, m_duration);
                if (m_randomize && CanRandomize())
                {
                    randomizeTweeners.Add(transform.DOBlendableRotateBy(m_valueVector3, m_duration / 2.0f));
                    randomizeTweeners.Add(transform.DOBlendableRotateBy(m_valueVector3, m_duration / 3.0f));
                    RandomizeTweeners(tweener, randomizeTweeners, m_component, EaseValueType.Vector3);
                }
                return true;
            // Absolute actions get no side tweens even with randomization on; the list stays
            // empty.
            case "LocalMove":
                tweener = transform.DOLocalMove(m_valueVector3, m_duration);
                return true;
            case "LocalRotate":
                tweener = transform.DOLocalRotate(m_valueVector3, m_duration);
                return true;
            case "Move":
                tweener = transform.DOMove(m_valueVector3, m_duration);
                return true;
            case "Rotate":
                tweener = transform.DORotate(m_valueVector3, m_duration);
                return true;
            case "Scale":
                tweener = transform.DOScale(m_valueVector3, m_duration);
                return true;
        }
        return false;
    }
    private bool TryGetTweener(SpriteRenderer spriteRenderer, string action, out Tweener tweener, out List<Tweener> randomizeTweeners, bool randomize = false)
    {
        tweener = null;
        randomizeTweeners = randomize ? new List<Tweener>() : null;
        switch (action)
        {
                case "BlendableColor": tweener = spriteRenderer.DOBlendableColor(m_valueColor, m_duration); return true;
                case "Color": tweener = spriteRenderer.DOColor(m_valueColor, m_duration); return true;
                case "Fade": tweener = spriteRenderer.DOFade(m_valueFloat, m_duration); return true;
        }
        return false;
    }
    private bool TryGetTweener(LayoutElement layoutElement, string action, out Tweener tweener, out List<Tweener> randomizeTweeners, bool randomize = false)
    {
        tweener = null;
        randomizeTweeners = randomize ? new List<Tweener>() : null;
        switch (action)
        {
                case "FlexibleSize": tweener = layoutElement.DOFlexibleSize(m_valueVector2, m_duration); return true;
                case "MinSize": tweener = layoutElement.DOMinSize(m_valueVector2, m_duration); return true;
                case "PreferredSize": tweener = layoutElement.DOPreferredSize(m_valueVector2, m_duration); return true;
        }
        return false;
    }
    private bool TryGetTweener(Image image, string action, out Tweener tweener, out List<Tweener> randomizeTweeners, bool randomize = false)
    {
        tweener = null;
        randomizeTweeners = randomize ? new List<Tweener>() : null;
        switch (action)
        {
                case "BlendableColor": tweener = image.DOBlendableColor(m_valueColor, m_duration); return true;
                case "Color": tweener = image.DOColor(m_valueColor, m_duration); return true;
                case "Fade": tweener = image.DOFade(m_valueFloat, m_duration); return true;
                case "FillAmount": tweener = image.DOFillAmount(m_valueFloat, m_duration); return true;
        }
        return false;
    }
    private bool TryGetTweener(CanvasGroup canvasGroup, string action, out Tweener tweener, out List<Tweener> randomizeTweeners, bool randomize = false)
    {
        tweener = null;
        randomizeTweeners = randomize ? new List<Tweener>() : null;
        // A CanvasGroup supports only Fade.
        if (action == "Fade")
        {
            tweener = canvasGroup.DOFade(m_valueFloat, m_duration);
            return true;
        }
        return false;
    }
#endregion
    /// <summary>
    /// Raised by the completion callback that Play registers on the sequence or the tweener.
    /// </summary>
    private void OnAnimationComplete() => AnimationComplete?.Invoke();
    private void OnStepComplete() => AnimationStepComplete?.Invoke();
}
