/*
 * Holds a daily reward's workbook-loaded conditions and products, kept in groups of seven, with
 * saved progress for day, group, first claim, streak and lock state. Only the lock goes through
 * PropertySetter; the other progress values are plain fields.
 */
using System.Collections.Generic;
using System.Linq;
using AM;
using AM.LazySystem;
using AM.LocaleSystem;
using AM.MetaSystem;
using AM.Utils;
using AM.Workbook;
using JetBrains.Annotations;
using PlayFab;
using Sirenix.OdinInspector;
using UnityEngine;

[WorkbookLoad("DailyReward")]
[WorkbookAssetPath("DailyReward")]
public class MetaDailyReward : MetaObject, ILockable
{
	[SerializeField] private MetaModel.MetaCondition[] m_conditions;
	/// <summary>
	/// Rewards come in groups of seven, one per day of a week, so the count must be a multiple of
	/// 7.
	/// </summary>
	[SerializeField, CollectionNotNull, ValidateInput("@m_products.Length % 7 == 0")]
	private MetaModel.MetaProduct[] m_products;

	[MetaData] private int m_currentDayIndex;
	[MetaData] private int m_currentRewardsGroupIndex;
	[MetaData] private bool m_claimedFirstTime;
	[MetaData] private int m_claimStreak;
	/// <summary>
	/// Locked by default until something unlocks it.
	/// </summary>
	[MetaData(true)] private bool m_locked;

	/// <summary>
	/// Set only from within the assembly; nothing in this class fills it, so it stays null until
	/// assigned.
	/// </summary>
	public List<IGrouping<int, MetaModel.MetaProduct>> GroupedProducts { get; internal set; }

	public bool Locked
	{
		get => m_locked;
		set => PropertySetter(ref m_locked, value, MetaProperties.Locked);
	}

	/// <summary>
	/// Write-only alias that forwards to Locked, so saved values also go through PropertySetter.
	/// </summary>
	public bool LockedSaved
	{
		set => Locked = value;
	}

	/// <summary>
	/// A plain auto-property, unlike Locked, so setting it does not call PropertySetter.
	/// </summary>
	public bool ConditionsSatisfied { get; set; }

	public MetaModel.MetaProduct[] Products => m_products;

	public MetaModel.MetaCondition[] Conditions => m_conditions;

	public int CurrentDayIndex
	{
		get => m_currentDayIndex;
		set => m_currentDayIndex = value;
	}

	public int ClaimStreak
	{
		get => m_claimStreak;
		set => m_claimStreak = value;
	}

	public int CurrentRewardsGroupIndex
	{
		get => m_currentRewardsGroupIndex;
		set => m_currentRewardsGroupIndex = value;
	}

	public bool ClaimedFirstTime
	{
		get => m_claimedFirstTime;
		set => m_claimedFirstTime = value;
	}

	public enum DailyRewardState
	{
		Claimed,
		ToClaim,
		UnClaimable
	}
}
