/*
 * Shows a resource count shifted by a temporary offset, so the label can display a value other
 * than the real count and then count toward it. The offset is reset to the inspector's initial
 * value on each object change, and every write to AddedValue redraws the label. AnimateToRealValue
 * tweens the offset to zero. AnimateToRealValuePingPong swings it to zero and back for a given
 * number of loops, with a punch-scale effect.
 */
using AM.LazySystem;
using AM.MetaSystem;
using DG.Tweening;
using MetaModel;
using System.Globalization;
using TMPro;
using UnityEngine;
using Utils;

/// <summary>
/// Meta resource fake view.
/// </summary>
public class MetaResourceFakeView : MetaView<MetaResource>
{
	#region Meta
    [SerializeField] private float m_delay;
    
    /// <summary>
    /// Offset applied when an object is assigned. For example, -100 makes the label show 100 less
    /// than the real count until it is animated.
    /// </summary>
    [SerializeField]
    private int initialAddedValue;
    
    [Header("Meta Resource"), SerializeField]
    private TextMeshProUGUI nameText;

    [SerializeField] private TextMeshProUGUI countText;

    [SerializeField] 
    private LazyImage iconImage;
    #endregion

    #region Animation
    /// <summary>
    /// Animation time
    /// </summary>
    [Header("Animation"), SerializeField]
    private float m_animationTime = 0.5f;
    #endregion

    private int m_addedValue;

    #region Properties
    /// <summary>
    /// Gets the value by which the displayed value should be added to the real value.
    /// </summary>
    public int AddedValue
    {
        get { return m_addedValue; }
        set
        {
            m_addedValue = value;
			
            UpdateCountText();
        }
    }
    #endregion

    //------------------------------------------------------------------------//
    // OVERRIDE METHODS                                                       // 
    //------------------------------------------------------------------------//
    /// <see cref="MetaView{TMetaContext}.OnChanged()"/>
    protected override void OnObjectChanged()
    {
        base.OnObjectChanged();

        MetaResource metaObject = GetObject();

        if (metaObject == null)
            return;

        Helpers.SetText(nameText, metaObject.DisplayName);

        if (iconImage != null && metaObject.Icon != null)
        {
            iconImage.sprite = metaObject.Icon;
        }
        // Written to the field and not the property, so the label is refreshed only once, by the
        // call below.
        m_addedValue = initialAddedValue;
        UpdateCountText();
    }

    /// <see cref="MetaView{TMetaContext}.OnChanged()"/>
    protected override void OnChanged()
    {
        base.OnChanged();
        UpdateCountText();
    }
    
    private void UpdateCountText()
    {
        // With a space as the group separator, "#,0" formats 1234567 as "1 234 567" and 0 as "0".
        NumberFormatInfo formatInfo = new NumberFormatInfo() { NumberGroupSeparator = " " };

        var metaObject = GetObject();

        if (metaObject == null)
            return;
        
        // The label shows the real count plus the offset. For example, a count of 500 with an
        // offset of -50 shows "450".
        Helpers.SetText(countText, (metaObject.Count + AddedValue).ToString("#,0", formatInfo));
    }

    //------------------------------------------------------------------------//
    // MAIN METHODS                                                           //
    //------------------------------------------------------------------------//
    /// <summary>
    /// Tweens the displayed value back to its real value.
    /// </summary>
    public void AnimateToRealValue()
    {
        // Each tween step goes through the AddedValue setter, so the label redraws on every step.
        // The tween waits m_delay seconds before it starts.
        DOTween.To(
                () => AddedValue,
                x => { AddedValue = x; }, 0, m_animationTime).SetEase(Ease.Linear).SetDelay(m_delay);
    }

    public void AnimateToRealValuePingPong(int loops)
    {
        // The starting offset is saved so the second tween can return to it. For example, -50 goes
        // to 0 and back to -50 once per loop.
        int tempValue = AddedValue;
        DOTween.Sequence()
            .Append(DOTween.To(
                    () => AddedValue,
                    x => { AddedValue = x; }, 0, m_animationTime).SetEase(Ease.Linear).SetDelay(m_delay))
            .Append(DOTween.To(
                    () => AddedValue,
                    x => { AddedValue = x; }, tempValue, m_animationTime).SetEase(Ease.Linear).SetDelay(m_delay))
            .SetLoops(loops, LoopType.Restart);
        // The punch lasts half of loops times the animation time, so 4 loops of 0.5 s give 1 s,
        // with 5 vibrations.
        transform.DOPunchScale(0.1f * Vector3.one, m_animationTime * loops / 2F, 5);
    }
}
