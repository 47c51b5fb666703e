/*
 * Rewarded ad configuration holding an enable flag, off by default, and its products.
 */
using AM.MetaSystem;
using Sirenix.OdinInspector;
using UnityEngine;


public class MetaRewardedAd : MetaObject
{
	[SerializeField] private bool m_enable = false;
	
	[SerializeField, CollectionNotNull] private MetaModel.MetaProduct[] m_products;

	public bool Enable => m_enable;
	
	public MetaModel.MetaProduct[] Products => m_products;
}
