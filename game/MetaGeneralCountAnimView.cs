/*
 * Animates the displayed count from the last shown value to the new one with a DOTween number
 * tween, or writes the new value straight away. RefreshLabel chooses between the two from the
 * increase, decrease and initial flags and from the remembered previous value. AnimateToRealValue
 * replaces any running tween and redraws the label on each tween step.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Playables;
using Utils;

public class MetaGeneralCountAnimView : MetaGeneralCountView
{
    [SerializeField] private float m_duration = 1.0f;
    [SerializeField] private float m_delay = 1.0f;
    [SerializeField] private Ease m_ease = Ease.Linear;
    [SerializeField] private bool m_increaseAnimation;
    [SerializeField] private bool m_decreaseAnimation;
    [SerializeField] private bool m_initialAnimation;
    /// <summary>
    /// Added to the property value before it is shown and before it is stored as the previous
    /// value.
    /// </summary>
    [SerializeField] private int m_fakeOffset;
    
    /// <summary>
    /// Null until the first valid refresh, which makes that refresh count as the initial one.
    /// </summary>
    private int? m_prevValue = null;
    private Tweener m_sequence;
    

    protected override void RefreshLabel()
    {
        if (HasProperty(DisplayedProperty) && Validated)
        {
            int newValue  = GetProperty(DisplayedProperty) + m_fakeOffset;

            if (m_prevValue != null)
            {
                // Equal values fall into the decrease branch, so 5 to 5 still starts a tween when
                // m_decreaseAnimation is set.
                bool increase = m_prevValue < newValue;
                if (m_increaseAnimation && increase)
                {
                    AnimateToRealValue(m_prevValue.Value, newValue);
                }
                else if (m_decreaseAnimation && !increase)
                {
                    AnimateToRealValue(m_prevValue.Value, newValue);
                }
                else
                {
                    Helpers.SetText(m_label, FormatValue(newValue));
                }
            }
            else if (m_initialAnimation)
            {
                AnimateToRealValue(0, newValue);
            }
            else
            {
                Helpers.SetText(m_label, FormatValue(newValue));
            }

            m_prevValue = newValue;
        }
    }

    private void AnimateToRealValue(int from, int to)
    {
        // Kill(true) finishes the running tween at its end state before it is replaced.
        m_sequence?.Kill(true);

        // The getter and setter tween the captured local 'from', and the label is redrawn from it
        // on every update after m_delay seconds.
        m_sequence = DOTween.To(() => from, x => from = x, to, m_duration)
            .OnUpdate(() => { Helpers.SetText(m_label, FormatValue(from)); })
            .SetEase(m_ease)
            .SetDelay(m_delay);
    }
}
