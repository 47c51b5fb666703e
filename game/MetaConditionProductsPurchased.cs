/*
 * Condition that is true once every assigned product has ever been purchased. A fully purchased
 * set resolves at initialization. Otherwise each product's EverPurchased property is watched, and
 * all watchers are removed together once the whole set is purchased.
 */
using AM.MetaSystem;
using AM.SaveSystem;
using System.Linq;
using JetBrains.Annotations;
using UniRx;
using UnityEngine;

public class MetaConditionProductsPurchased : MetaModel.MetaCondition
{
	[SerializeField] private MetaModel.MetaProduct[] m_products;

	private bool AreProductsPurchased()
	{
		// All returns true for an empty array, so an empty but non-null list makes the condition
		// true at once.
		return m_products.All(p => p.EverPurchased);
	}

	protected override void OnInitialize()
	{
		if (m_products == null)
		{
			UnityEngine.Debug.LogWarning($"No products assigned, condition {name} will always be false.", this);
			IsTrue ??= new ReactiveProperty<bool>();
			IsTrue.Value = false;
		}
		else if (AreProductsPurchased())
		{
			IsTrue ??= new ReactiveProperty<bool>();
			IsTrue.Value = true;
		}
		else
		{
			foreach (var product in m_products)
			{
				MetaDispatcher.AddObjectPropertyDependency(product, MetaProperties.EverPurchased, OnStateChanged);
			}
		}
	}

	private void OnStateChanged()
	{
		IsTrue ??= new ReactiveProperty<bool>();
		if (AreProductsPurchased())
		{
			IsTrue.Value = true;
			foreach (var product in m_products)
			{
				MetaDispatcher.RemObjectPropertyDependency(product, MetaProperties.EverPurchased, OnStateChanged);
			}
		}
	}
}
