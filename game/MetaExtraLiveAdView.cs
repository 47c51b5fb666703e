/*
 * Shows whether an extra life can be earned by watching an ad, and forwards button clicks to the
 * rewarded ads controller. The groups are refreshed when the bound object is replaced.
 */
using AM.MetaSystem;
using UnityEngine;
using UniRx;
using UnityEngine.UI;

public class MetaExtraLiveAdView : MetaView<MetaExtraLiveAd>
{
	[SerializeField] private Button m_adButton = null;
	[SerializeField] private GameObject[] m_adAvailableGroup = null;
	[SerializeField] private GameObject[] m_adUnavailableGroup = null;

	protected override void OnInitialize()
	{
		Utils.Helpers.AddListenerOnClick(m_adButton, ClaimWithAd);
	}

	protected override void OnObjectChanged()
	{
		base.OnObjectChanged();
		var obj = GetObject();
		
		if (!InternetManager.Initialized || obj == null)
			return;

		// A disabled offer hides both groups and the button itself.
		if (!obj.Enable)
		{
			Utils.Helpers.SetActive(m_adAvailableGroup, false);
			Utils.Helpers.SetActive(m_adUnavailableGroup, false);
			Utils.Helpers.SetActiveGameObject(m_adButton, false);
			return;
		}
		
		// The ad counts as available only when a video is loaded, the object allows an ad and
		// there is a connection. Otherwise the unavailable group shows.
		var returnLive = AppicHub.IsRewardVideoAvailable() && obj.IsAdAvailable;
		var isConnected = InternetManager.Instance.IsConnected();
		Utils.Helpers.SetActive(m_adAvailableGroup, returnLive && isConnected);
		Utils.Helpers.SetActive(m_adUnavailableGroup, !(returnLive && isConnected));
	}
	
	private void ClaimWithAd()
	{
		if (!MetaRewardedAdsController.Initialized)
			return;
		
		MetaRewardedAdsController.Instance.ClaimLiveWithAd();
	}
}
