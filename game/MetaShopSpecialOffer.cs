/*
 * Shop special offer that sets its status and lock at start. It checks, in order, whether the
 * offer is disabled, purchased, or expired (initial start date plus duration before local now);
 * otherwise it is active and unlocked.
 */
using AM;
using AM.Utils;
using AM.Workbook;
using JetBrains.Annotations;
using UnityEngine;

[WorkbookLoad("SpecialOffers")]
[WorkbookAssetPath("SpecialOffers")]
public class MetaShopSpecialOffer : MetaModel.MetaOffer
{
	public RepeatableTimer Timer { get; set; }

	[UsedImplicitly]
	protected void MetaStart()
	{
		Status = new(); 
		if (!Enable)
		{
			Status.Value = OfferStatus.Disabled;
			Locked = true;
		}
		else if (Purchased)
		{
			Status.Value = OfferStatus.Purchased;
			Locked = true;
		}
		else if (InitialStartDate + Duration < Singleton<MetaTimeManager>.EarlyInstance.localNow)
		{
			Status.Value = OfferStatus.Expired;
			Locked = true;
		}
		else
		{
			Status.Value = OfferStatus.Active;
			Locked = false;
		}
	}
}
