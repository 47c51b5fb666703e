/*
 * An extra-life rewarded ad loaded from the AdsFeatures workbook. It becomes available again once
 * the configured renew span has passed since its last recorded use.
 */
using System;
using AM.MetaSystem;
using AM.Workbook;
using MetaModel;
using UnityEngine;

[WorkbookLoad("AdsFeatures")]
[WorkbookAssetPath("AdsFeatures")]
public class MetaExtraLiveAd : MetaRewardedAd
{
    [SerializeField]
    private AM.Utils.TimeSpanSerialized m_renewTimeSpan;

    [MetaData]
    private DateTime m_lastUsedTimeStamp;

    public DateTime LastUsedTimeStamp
    {
        get => m_lastUsedTimeStamp;
        set => m_lastUsedTimeStamp = value;
    }

    /// <summary>
    /// For example, with a renew span of 30 minutes and a last use 20 minutes before localNow, the
    /// ad stays unavailable until 10 more minutes pass, and it is unavailable whenever Enable is
    /// false.
    /// </summary>
    public bool IsAdAvailable => Enable && MetaTimeManager.EarlyInstance.localNow - LastUsedTimeStamp >= (TimeSpan)m_renewTimeSpan;
}
