/*
 * Condition that compares whether an IAP purchase happened within a configured time span against
 * an expected flag. A missing or non-positive span makes it false. Otherwise it re-evaluates on
 * cheat time offset changes, and after any successful MetaIAPProduct purchase it sets itself to
 * the expected flag directly.
 */
using AM;
using AM.MetaSystem;
using AM.SaveSystem;
using AM.Utils;
using JetBrains.Annotations;
using System;
using UniRx;
using UnityEngine;

public class MetaConditionMonetization : MetaModel.MetaCondition
{
	[SerializeField] private TimeSpanSerialized m_time;
	[SerializeField] private bool m_purchased = false;

	protected override void OnInitialize()
	{
		if (m_time == null || m_time <= TimeSpan.Zero)
		{
			UnityEngine.Debug.LogWarning($"No time assigned, condition {name} will always be false.", this);
			IsTrue.Value = false;
		}
		else
		{
			UpdateState();
			Singleton<MetaTimeManager>.EarlyInstance.OnCheatOffsetChanged.Subscribe(_ => { UpdateState(); });
			
			Singleton<ProductsController>.EarlyInstance.OnPurchaseAsObservable()
				.Where(p => p.Product != null && p.Product is MetaModel.MetaIAPProduct &&
				            p.State == PurchaseMessage.PurchaseState.Succeeded)
				.Subscribe(x => OnIAPPurchase());
		}
	}

	private void UpdateState()
	{
		var res = Singleton<ProductsController>.EarlyInstance.HasPurchasedIAP(m_time) == m_purchased;
		IsTrue ??= new ReactiveProperty<bool>();
		IsTrue.Value = res;
	}

	private void OnIAPPurchase()
	{
		IsTrue ??= new ReactiveProperty<bool>();
		// A fresh purchase counts as purchased, so the result equals m_purchased: true when a
		// purchase is expected, false otherwise.
		IsTrue.Value = m_purchased;
	}
}
