/*
 * Producer configuration and saved state: a product made over a production time given in minutes,
 * plus a lock flag, conditions and a production mode. Timing values derive from the saved start
 * time, with the meta time manager's UTC clock as now. Without a start time they yield zero or
 * null.
 */
using System;
using AM;
using AM.LocaleSystem;
using AM.MetaSystem;
using AM.Utils;
using JetBrains.Annotations;
using Sirenix.OdinInspector;
using UnityEngine;

[AM.Workbook.WorkbookLoad("Producers")]
[AM.Workbook.WorkbookAssetPath("Producers")]
public class MetaProducer : MetaObject
{
	[SerializeField] private LocaleString m_displayName;
	[SerializeField, Required, ValidateInput("@m_product.ClaimCost == 0")]
	private MetaModel.MetaProduct m_product;
	[SerializeField, ValidateCount(0, Operators.Greater, MessageType = InfoMessageType.Error)]
	private float m_productionTime;
	[SerializeField] private bool m_initiallyLocked;
	[SerializeField] private MetaModel.MetaCondition[] m_conditions;

	[MetaData(ProductionModeType.Pending)] private ProductionModeType m_productionMode;
	[MetaData(true)] private bool m_locked;
	[MetaData] private DateTime? m_productionStartTime;
	private bool m_conditionsSatisfied;

	public bool ConditionsSatisfied
	{
		get => m_conditionsSatisfied;
		set => PropertySetter(ref m_conditionsSatisfied, value, MetaProperties.ConditionsSatisfied);
	}

	public bool Locked
	{
		get => m_locked;
		set => PropertySetter(ref m_locked, value, MetaProperties.Locked);
	}
	
	public ProductionModeType ProductionMode
	{
		get => m_productionMode;
		set => PropertySetter(ref m_productionMode, value, MetaProperties.ProductionMode);
	}
	
	public LocaleString DisplayName => m_displayName;
	
	/// <summary>
	/// Keeps fractional minutes, unlike NextProductionTime, which rounds. With 2.4 minutes this
	/// gives start plus 144 seconds, while NextProductionTime gives start plus 2 minutes.
	/// </summary>
	public DateTime? NextRefillTime => m_productionStartTime?.AddMinutes(m_productionTime);

	[UsedImplicitly]
	public TimeSpan NextRefillTimeSpan => !NextRefillTime.HasValue
		? TimeSpan.Zero
		: NextRefillTime.Value - Singleton<MetaTimeManager>.Instance.utcNow;
	public DateTime? ProductionStartTime
	{
		get => m_productionStartTime;
		set => m_productionStartTime = value;
	}
	private TimeSpan ProductionTimeSpan => new TimeSpan(0, Mathf.RoundToInt(m_productionTime), 0);
	
	/// <summary>
	/// Elapsed seconds divided by total seconds, with no clamping. For example, 5 of 10 minutes
	/// gives 300/600 = 0.5, and the value passes 1 once the production time has elapsed.
	/// </summary>
	public float ProductionProgress => m_productionStartTime.HasValue
		? (float)(Singleton<MetaTimeManager>.Instance.utcNow - m_productionStartTime.Value).TotalSeconds /
		  (m_productionTime * 60)
		: 0f;

	public DateTime? NextProductionTime => m_productionStartTime.HasValue
		? m_productionStartTime + ProductionTimeSpan
		: null;
	
	public MetaModel.MetaProduct Product => m_product;

	public MetaModel.MetaCondition[] Conditions => m_conditions;

	public float ProductionTime => m_productionTime;

	[UsedImplicitly]
	void MetaAwake()
	{
		// The saved lock defaults to true, so only producers not marked initially locked are
		// opened here, each time MetaAwake runs.
		if (!m_initiallyLocked)
		{
			m_locked = false;
		}
	}
}
