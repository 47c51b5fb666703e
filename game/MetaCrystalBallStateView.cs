/*
 * Shows the crystal-ball ad's state by switching groups of objects on or off, and points a child
 * context at the product that matches today's usage count. OnChanged reads the bound object's
 * state and passes it to StateChanged, which refreshes the groups first and then picks a per-state
 * animation hook.
 */
using AM.MetaSystem;
using UnityEngine;

public class MetaCrystalBallStateView : MetaView<MetaCrystalBallAd>
{
	[SerializeField] MetaContext m_currentProductContext;

	[Space(10)]
	[SerializeField] private GameObject[] m_readyToWatchAd;
	[SerializeField] private GameObject[] m_readyToWatchAdSecondStage;
	[SerializeField] private GameObject[] m_adsLimitReached;
	[SerializeField] private GameObject[] m_adsUnavailable;

	[Space(10)]
	[SerializeField] private GameObject[] m_adAvailableToWatch;

	protected override void OnChanged()
	{
		var obj = GetObject();
		if(obj == null)
		{
			return;
		}

		StateChanged(obj.CrystalBallState);
	}

	private void StateChanged(MetaCrystalBallAd.State state)
	{
		RefreshUI(state);

		switch (state)
		{
			case MetaCrystalBallAd.State.ReadyToWatchSecondStage:

				PlayReadyToClaimSecondStageAnimation();
				break;

			case MetaCrystalBallAd.State.LimitReached:

				PlayLimitReachedAnimation();
				break;


		}
	}

	private void PlayReadyToClaimSecondStageAnimation()
	{
	}

	private void PlayLimitReachedAnimation()
	{
	}

	private void RefreshUI(MetaCrystalBallAd.State state)
	{
		// Reward video availability is read once and combined with the state, so a ready state
		// with no video loaded shows only the unavailable groups.
		var adAvailable = AppicHub.IsRewardVideoAvailable();

		Utils.Helpers.SetActive(m_readyToWatchAd, state == MetaCrystalBallAd.State.ReadyToWatch && adAvailable);
		Utils.Helpers.SetActive(m_adsLimitReached, state == MetaCrystalBallAd.State.LimitReached);
		Utils.Helpers.SetActive(m_readyToWatchAdSecondStage, state == MetaCrystalBallAd.State.ReadyToWatchSecondStage && adAvailable);

		// This does not depend on the state: with no video loaded it is on even next to the
		// limit-reached groups.
		Utils.Helpers.SetActive(m_adsUnavailable, !adAvailable);

		Utils.Helpers.SetActive(m_adAvailableToWatch,
			(state == MetaCrystalBallAd.State.ReadyToWatch ||
			state == MetaCrystalBallAd.State.ReadyToWatchSecondStage) && adAvailable);

		var obj = GetObject();
		int todayUsage = obj.TodayUsage;

		// TodayUsage indexes Products. With three products and a usage of 2, the third product is
		// shown; a usage of 3 or more leaves the context on its previous product.
		if (obj != null && m_currentProductContext != null && todayUsage >= 0 && todayUsage < obj.Products.Length)
		{
			m_currentProductContext.SetObject(obj.Products[todayUsage]);
		}
	}
}
