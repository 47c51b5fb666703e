/*
 * Shows how many more won levels are needed. It takes the LevelsWonInSeries threshold and
 * subtracts the event's progress, for example 10 minus 4 shows 6 between Prefix and Suffix.
 */
using AM.MetaSystem;
using MetaModel;
using Sirenix.OdinInspector;
using UnityEngine;
using Utils;

public class MetaVariantLevelsLeftToUnlockView : MetaGenericSingleLabelView<int>
{
    [Required]
    [SerializeField]
    private LazyMetaObject m_lazyTLE;

    private MetaTLEWinLevels m_tle;

    protected override MetaProperty<int> DisplayedProperty => MetaProperties.LevelsWonInSeries;

    protected override bool Validated => !string.IsNullOrEmpty(GetProperty<int>(DisplayedProperty).ToString());

    private MetaTLEWinLevels TLE
    {
        get
        {
            // The event is resolved from the lazy reference on first use and cached; a failed cast
            // leaves it null, so the lookup repeats on the next access.
            if (m_tle == null)
                m_tle = m_lazyTLE.MetaObject as MetaTLEWinLevels;
            return m_tle;
        }
    }

    protected override void RefreshLabel()
    {
        if (HasProperty(DisplayedProperty) && Validated)
            Helpers.SetText(m_label, Prefix + (GetProperty<int>(DisplayedProperty) - TLE.Progress) + Suffix);
    }
}
