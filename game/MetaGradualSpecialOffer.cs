/*
 * Special offer whose products unlock one by one as paired conditions become true. At start,
 * unless already purchased, it adds the bonus and free products, sorts all products by Order,
 * locks them, and pairs each condition with the product at the same index.
 */
using AM;
using AM.Extensions;
using JetBrains.Annotations;
using System;
using System.Linq;
using UniRx;
using System.Collections.Generic;
using UnityEngine;

public class MetaGradualSpecialOffer : MetaModel.MetaSpecialOffer
{
	[SerializeField] private MetaModel.MetaProduct m_bonusProduct;
	[SerializeField, CollectionNotNull] private MetaModel.MetaCondition[] m_productsUnlockConditions;

	public MetaModel.MetaProduct BonusProduct => m_bonusProduct;

	[UsedImplicitly]
	protected void MetaStart()
	{
		if (Purchased)
		{
			return;
		}
		if (m_bonusProduct != null)
		{
			AllProducts.Add(m_bonusProduct);
		}

		if (m_freeProducts != null)
		{
			AllProducts.AddRange(m_freeProducts);
		}

		AllProducts = AllProducts.OrderBy(p => p.Order).ToList();
		// Pairing is by position after sorting, so condition i unlocks the i-th product by Order.
		// On a count mismatch the method returns before locking, so no product's lock is changed.
		if (AllProducts.Count != m_productsUnlockConditions.Length)
		{
			Debug.LogError("AllProducts and ProductsUnlockConditions length is not equal.");
			return;
		}
		AllProducts.ForEach(p => p.Locked = true);
		foreach (var condition in m_productsUnlockConditions)
		{
			condition.Initialize();
			if (condition.IsTrue.HasValue && condition.IsTrue.Value)
			{
				StageConditionMet(condition);
			}
			else
			{
				// Subscriptions live as long as the special offer manager.
				condition.IsTrue.Where(value => value).Subscribe(value => StageConditionMet(condition))
					.AddTo(Singleton<MetaSpecialOfferManager>.EarlyInstance);
			}
		}
	}

	private void StageConditionMet(MetaModel.MetaCondition condition)
	{
		int index = m_productsUnlockConditions.IndexOf(condition);
		AllProducts[index].Locked = false;
	}
}
