/*
 * Toggles two object groups by whether a reward video is available and the internet manager
 * reports a connection. The groups refresh on object changes and on every internet state change.
 */
using AM.MetaSystem;
using UniRx;
using UnityEngine;

public class MetaDailyRewardAdAvailableGroupsView : MetaView<MetaDailyReward>
{
	[SerializeField] private GameObject[] m_adAvailable;
	[SerializeField] private GameObject[] m_adUnavailable;

	protected override void OnInitialize()
	{
		base.OnInitialize();

		if (!InternetManager.Initialized)
			return;

		// The subscription is tied to this component's lifetime. If the internet manager is not
		// initialized at this point, no connection updates arrive later.
		InternetManager.Instance.OnStateChanged.Subscribe(_ => OnObjectChanged()).AddTo(this);
	}

	protected override void OnObjectChanged()
	{
		base.OnObjectChanged();

		if (!InternetManager.Initialized)
			return;

		var rewardVideoAvailable = AppicHub.IsRewardVideoAvailable();
		var isConnected = InternetManager.Instance.IsConnected();
		Utils.Helpers.SetActive(m_adAvailable, rewardVideoAvailable && isConnected);
		Utils.Helpers.SetActive(m_adUnavailable, !(rewardVideoAvailable && isConnected));
	}
}
