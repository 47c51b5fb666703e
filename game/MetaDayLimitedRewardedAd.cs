/*
 * A rewarded ad with a daily usage cap, a set of conditions and a lock flag. The cap and the
 * conditions come from serialized data. Today's usage and the lock are saved metadata, and their
 * setters go through PropertySetter with a MetaProperties key so changes are reported. LockedSaved
 * is a write-only alias that routes through the Locked setter.
 */
using AM.MetaSystem;
using MetaModel;
using Sirenix.OdinInspector;
using UnityEngine;

public class MetaDayLimitedRewardedAd : MetaRewardedAd, ILockable
{
    [SerializeField]
    [CollectionNotNull]
    private MetaCondition[] m_conditions;

    public MetaCondition[] Conditions => m_conditions;
    public bool ConditionsSatisfied { get; set; }

    [SerializeField]
    [ValidateCount(0, Operators.GreaterOrEqual, null, InfoMessageType.Error)]
    private int m_limitPerDay;

    public int LimitPerDay => m_limitPerDay;

    [MetaData]
    private int m_todayUsage;

    public int TodayUsage 
    {
        get { return m_todayUsage; }
        set => PropertySetter(ref m_todayUsage, value, MetaProperties.TodayUsage);
    }

    [MetaData(true)]
    private bool m_locked = true;

    public bool Locked
    {
        get { return m_locked; }
        set => PropertySetter(ref m_locked, value, MetaProperties.Locked);
    }

    public bool LockedSaved
    {
        set => Locked = value;
    }
}
