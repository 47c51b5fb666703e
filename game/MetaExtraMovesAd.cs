/// <summary>
/// Day-limited rewarded ad for extra moves, available only while enabled, unlocked, under its daily
/// limit and with no bonus already activated.
/// </summary>
[AM.Workbook.WorkbookLoad("AdsFeatures")]
[AM.Workbook.WorkbookAssetPath("AdsFeatures")]
public class MetaExtraMovesAd : MetaDayLimitedRewardedAd
{
	[AM.MetaSystem.MetaData]
	private bool m_bonusActivated;

	public bool BonusActivated
	{
		get { return m_bonusActivated; }
		set { PropertySetter(ref m_bonusActivated, value, MetaProperties.BonusActivated); }
	}

	public bool IsAdAvailable => Enable && !Locked && LimitPerDay > TodayUsage && !BonusActivated;

}
