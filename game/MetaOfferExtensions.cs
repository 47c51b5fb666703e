/*
 * Status and time helpers for offers, reading the offer's status, its dates and the meta time
 * manager's local clock.
 */
using AM;
using System;
using UnityEngine;

public static class MetaOfferExtensions
{
	public static bool IsExpired(this MetaModel.MetaOffer offer)
	{
		if (offer.Status.HasValue && offer.Status.Value == MetaModel.MetaOffer.OfferStatus.Expired)
		{
			return true;
		}

		// An offer also counts as expired once its end date has passed, even if its status is not
		// Expired.
		return offer.EndDate.HasValue && offer.EndDate.Value < Singleton<MetaTimeManager>.EarlyInstance.localNow;
	}

	public static bool IsActive(this MetaModel.MetaOffer offer)
	{
		return offer.Status != null && offer.Status.HasValue &&
		       offer.Status.Value == MetaModel.MetaOffer.OfferStatus.Active;
	}

	public static bool IsActivateable(this MetaModel.MetaOffer offer)
	{
		return offer.Status != null && offer.Status.HasValue &&
		       offer.Status.Value == MetaModel.MetaOffer.OfferStatus.ReadyForActivation;
	}

	public static bool DisplayedToday(this MetaModel.MetaOffer offer)
	{
		if (!offer.LastDisplayTime.HasValue)
		{
			return false;
		}

		var lastDisplayTime = offer.LastDisplayTime.Value;
		var localNow = Singleton<MetaTimeManager>.EarlyInstance.localNow;

		// The window runs from local midnight to the next midnight. For example, at 15:00 a
		// display at 00:30 today counts, while one at 23:59 yesterday does not.
		var todayStart = new DateTime(localNow.Year, localNow.Month, localNow.Day, 0, 0, 0, 0, DateTimeKind.Local);
		var todayEnd = todayStart.AddDays(1);

		return lastDisplayTime >= todayStart && lastDisplayTime < todayEnd;
	}

	public static bool IsGroupOffer(this MetaModel.MetaOffer offer)
	{
		return offer.Group != null;
	}
}
