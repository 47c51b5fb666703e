/*
 * Condition that is true while local time lies strictly between two configured dates. It evaluates
 * on initialization and again on each local day change, and drops its subscription and restart
 * handler when the app is about to restart.
 */
using AM;
using AM.MetaSystem;
using AM.SaveSystem;
using AM.Utils;
using JetBrains.Annotations;
using System;
using UniRx;
using UnityEngine;

public class MetaConditionLoginDateRange : MetaModel.MetaCondition
{
	[SerializeField] private DateTimeSerialized m_fromDate;
	[SerializeField] private DateTimeSerialized m_toDate;
	[System.NonSerialized] private IDisposable m_dateChangeSubscription;

	private DateTime FromDate => m_fromDate;
	private DateTime ToDate => m_toDate;


	protected override void OnInitialize()
	{
		UpdateState();
		m_dateChangeSubscription = Singleton<MetaTimeManager>.EarlyInstance.LocalDayChanged().Subscribe(_ =>
		{
			UpdateState();
		});
		
		App.OnWillRestart += Clear;
	}

	private void UpdateState()
	{
		// Without an initialized time manager the state is left unchanged.
		if (!Singleton<MetaTimeManager>.Initialized)
		{
			return;
		}
		
		var currentTime = Singleton<MetaTimeManager>.EarlyInstance.localNow;
		// Both bounds are exclusive. Because the state refreshes only at initialization and day
		// changes, a bound falling mid-day takes effect at the next day change.
		if (currentTime.Ticks > FromDate.Ticks && currentTime.Ticks < ToDate.Ticks)
		{
			IsTrue.Value = true;
		}
		else
		{
			IsTrue.Value = false;
		}
	}

	private void Clear(RestartMode obj = default)
	{
		m_dateChangeSubscription?.Dispose();
		App.OnWillRestart -= Clear;
	}
}
