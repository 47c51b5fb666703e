/*
 * Becomes true once the linked previous offer's status turns Expired; with no previous offer, or
 * one already expired, it is true at initialization.
 */
using System;
using MetaModel;
using UniRx;
using UnityEngine;

public class MetaSpecialOfferConditionChain : MetaCondition
{
	#region Properties

	[SerializeField]
	private MetaSpecialOffer m_previousOffer;
	public MetaSpecialOffer PreviousOffer => m_previousOffer;

	#endregion

	protected override void OnInitialize()
	{
		if (PreviousOffer == null
		    || PreviousOffer.IsExpired())
		{
			IsTrue.Value = true;
			return;
		}
		PreviousOffer.Status
			.Where(s => s == MetaOffer.OfferStatus.Expired)
			.Subscribe(_ => IsTrue.Value = true);
	}
}
