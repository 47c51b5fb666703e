/*
 * A purchase window that checks the connection once it has opened. When offline, it opens a simple
 * information window with its localized no-internet message and button text, and dismissing that
 * message also closes this window.
 */
using AM.Extensions;
using AM.LocaleSystem;
using AM.WindowSystem;
using LinqToGameObject;
using MetaModel;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using AM;
using UniRx;

[StaticPrefab("Assets/_Bundles/UI/UI_Commons/Prefabs/MetaWindows/Purchases/MetaWindow_CrystalBall.prefab")]
[StaticPrefabScene("Assets/_Scenes/MetaWindows/Purchases/MetaWindow_CrystalBall.unity")]
public class MetaWindow_CrystalBall : LandaBexWindow
{
	[Header("Purchase Failed No Internet Message")]
	[SerializeField] private LocaleString m_purchaseFailedNoInternetMessage;

	[Header("Purchase Failed No Internet Button Text")]
	[SerializeField] private LocaleString m_purchaseFailedNoInternetButtonText;

	public override void OnWindowOpened()
	{
		base.OnWindowOpened();

		// If any of the three singletons is not yet initialized, the check is skipped entirely, so
		// this window stays open even without a connection.
		if (!(Singleton<InternetManager>.Initialized && Singleton<ProductsController>.Initialized && Singleton<WindowManager>.Initialized))
			return;

		if (Singleton<InternetManager>.Instance.IsConnected())
			return;

		OpenInternetConnectionError();
	}

	public void OpenInternetConnectionError()
	{
		// The callback ignores both its arguments, so however the message window closes, this
		// window closes too.
		Singleton<WindowManager>.Instance.OpenWindow<MetaWindow_SimpleInformation>(
			new SimpleInformationWindowContext(m_purchaseFailedNoInternetMessage, m_purchaseFailedNoInternetButtonText),
			(_, __) => CloseWindow());
	}
}
