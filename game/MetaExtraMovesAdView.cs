/*
 * Reflects the extra-moves ad offer: whether an ad can be watched, whether the bonus is already
 * activated, and whether the ad button can be pressed. It refreshes on every change of the object,
 * not only on replacement, and clicks go to the rewarded ads controller.
 */
using AM.MetaSystem;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;

public class MetaExtraMovesAdView : MetaView<MetaExtraMovesAd>
{
	[SerializeField] private Button m_adButton = null;
	[SerializeField] private GameObject[] m_adAvailableGroup = null;
	[SerializeField] private GameObject[] m_adUnavailableGroup = null;
    /// <summary>
    /// FormerlySerializedAs keeps values that were saved under the earlier field names.
    /// </summary>
    [SerializeField, FormerlySerializedAs("m_adActivatedGroup")] private GameObject[] m_bonusActivatedGroup = null;
    [SerializeField, FormerlySerializedAs("m_adNotActivatedGroup")] private GameObject[] m_bonusNotActivatedGroup = null;

	protected override void OnInitialize()
	{
		Utils.Helpers.AddListenerOnClick(m_adButton, ClaimWithAd);
	}

	protected override void OnChanged()
	{
		base.OnChanged();
		var obj = GetObject();

		if (!InternetManager.Initialized || obj == null)
			return;

		if (!obj.Enable)
		{
			Utils.Helpers.SetActive(m_adAvailableGroup, false);
			Utils.Helpers.SetActive(m_adUnavailableGroup, false);
			Utils.Helpers.SetActive(m_bonusActivatedGroup, false);
			Utils.Helpers.SetActive(m_bonusNotActivatedGroup, false);
			Utils.Helpers.SetActiveGameObject(m_adButton, false);
			return;
		}
		
		var returnMoves = AppicHub.IsRewardVideoAvailable() && obj.IsAdAvailable;
		var isConnected = InternetManager.Instance.IsConnected();

		// An activated bonus keeps the available group on even without a video or connection. An
		// activated bonus while offline therefore shows both the available and unavailable groups.
		Utils.Helpers.SetActive(m_adAvailableGroup, obj.BonusActivated || (returnMoves && isConnected));
		Utils.Helpers.SetActive(m_adUnavailableGroup, !(returnMoves && isConnected));

		Utils.Helpers.SetActive(m_bonusActivatedGroup, obj.BonusActivated);
		Utils.Helpers.SetActive(m_bonusNotActivatedGroup, !obj.BonusActivated);
		// Once the bonus is activated, the button is made non-interactable.
		Utils.Helpers.SetInteractable(m_adButton, !obj.BonusActivated, false);
	}
	
	private void ClaimWithAd()
	{
		if (!MetaRewardedAdsController.Initialized)
			return;
		
		MetaRewardedAdsController.Instance.ClaimMovesWithAd();
	}
}
