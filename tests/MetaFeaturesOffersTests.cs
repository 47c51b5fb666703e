/*
 * Builds the special-offer setup on the map and follows the offers' life cycle. The gradual offer
 * shows in the HUD slot, is bought stage by stage and then gives its bonus; an offer's window
 * opens by itself once and again from its HUD button; an expired offer gives way to one whose
 * condition becomes true. StartOffers registers store products and prefabs and configures the
 * manager before StartOnMap, then mounts a HUD slot on the current canvas screen. Time moves
 * through MetaTimeManager's cheatOffset, and store payments are steered by
 * Billing.PaymentsSucceed.
 */
using System;
using System.Linq;
using AM.WindowSystem;
using MetaModel;
using UnityEngine;
using UniRx;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>Special offers (MetaSpecialOfferManager): shown in the HUD once their conditions hold, bought, expired; the gradual offer's bonus.</summary>
	public class MetaFeaturesOffersTests : MetaFeaturesTest
	{
		/// <summary>
		/// The offer manager as the start holds it (one offer activated an hour at most), and the HUD's offer slot on the
		/// map; the offers' HUD and window prefabs.
		/// </summary>
		static MetaSpecialOfferHUDView StartOffers()
		{
			// Both store products are registered before StartOnMap, ahead of the wait for
			// IAPStoreListener.
			Billing.AddProduct("gradual_offer", 4.99m, "USD");
			Billing.AddProduct("welcome_offer", 2.99m, "USD");
			var hud = Resources.AddPrefab("Offers/OfferHUD");
			SetField(hud.AddComponent<MetaSpecialOfferHUDPrefab>(), "m_button", hud.AddComponent<Button>());
			Part<MetaSpecialOfferCountdownView>(hud, "Countdown");
			var window = WindowPrefab<MetaWindow_SpecialOffer>().AddComponent<MetaWindow_SpecialOffer>();
			var windowContainer = new GameObject("Container");
			windowContainer.transform.SetParent(window.transform, false);
			SetField(window, "m_container", windowContainer);
			SetField(window, "m_purchaseDisableButtons", new Button[0]);
			var variant = Resources.AddPrefab("Offers/OfferWindow");
			var parts = variant.AddComponent<MetaSpecialOfferWindowPrefab>();
			// The Buy part's button is shared: it is both the IAP purchase view's m_purchaseButton
			// and the window prefab's m_purchaseButton, so pressing PurchaseButton drives the
			// store purchase.
			var buy = Part<MetaIAPProductPurchaseView>(variant, "Buy");
			SetField(buy, "m_purchaseButton", buy.gameObject.AddComponent<Button>());
			SetField(parts, "m_purchaseButton", buy.GetComponent<Button>());
			SetField(parts, "m_closeButton", Part<Button>(variant, "Close"));
			SetField(parts, "m_additionalText", Part<TMPro.TextMeshProUGUI>(variant, "Text"));
			// The context view is bound to the purchase view's Context, the same context the Buy
			// part uses.
			SetField(variant.AddComponent<MetaSpecialOfferProductContextView>(), "m_productContext", buy.Context);
			var managerObject = new GameObject("MetaSpecialOfferManager");
			managerObject.SetActive(false);
			// Set applies the JSON while the object is inactive. A TimeSpan has 10,000,000 ticks
			// per second, so 36,000,000,000 ticks make 3,600 s, one hour between activations.
			Set(managerObject.AddComponent<MetaSpecialOfferManager>(), "{\"m_minTimeBetweenOfferActivations\": {\"m_ticks\": 36000000000}}");
			managerObject.SetActive(true);
			StartOnMap();
			Assert.True(RunUntil(() => MetaSpecialOfferManager.Initialized && IAPStoreListener.Initialized), Log());

			var slot = new GameObject("SpecialOfferSlot");
			// The slot stays inactive until its m_prefabContainer is set and it is parented to the
			// current screen, so the view starts with its container already in place.
			slot.SetActive(false);
			var view = slot.AddComponent<MetaSpecialOfferHUDView>();
			var container = new GameObject("Container");
			container.transform.SetParent(slot.transform, false);
			SetField(view, "m_prefabContainer", container);
			slot.transform.SetParent(CanvasScreenManager.Instance.Current.transform, false);
			slot.SetActive(true);
			return view;
		}

		[Fact]
		public void GradualOffer_IsShown_ItsStagesBought_AndTheBonusGivenWhenAllAre()
		{
			var view = StartOffers();
			var offer = Find<MetaGradualSpecialOffer>("GradualOffer");
			Assert.True(RunUntil(() => view.GetObject() == offer, 10), Log());
			Assert.Equal(MetaOffer.OfferStatus.Active, offer.Status.Value);
			// FinishTime must lie about three hours after local now, within a minute.
			Assert.Equal(DateTime.Now.AddHours(3), offer.FinishTime.Value, TimeSpan.FromMinutes(1));
			var coins = MetaControllers.Instance.Coins;
			var lives = MetaControllers.Instance.Lives;
			while (lives.Count() > 0) lives.Take(1);
			int before = coins.Count();

			// The free stage alone pays 100 coins, but it neither completes the offer nor grants
			// the bonus.
			ProductsController.Instance.Purchase(offer.FreeProducts[0]);
			Assert.Equal(before + 100, coins.Count());
			Assert.False(offer.Purchased);
			Assert.False(offer.BonusProduct.EverPurchased);

			Billing.PaymentsSucceed = true;
			// With payments succeeding, the paid stage completes over frames. Coins then total
			// 1,100 above the start, 100 from the free stage plus 1,000 more, and lives are back
			// at Limit.
			ProductsController.Instance.Purchase(offer.IAPProducts[0]);
			Assert.True(RunUntil(() => offer.Purchased, 10), Log());
			Assert.Equal(before + 1100, coins.Count());
			Assert.True(offer.BonusProduct.EverPurchased);
			Assert.Equal(lives.GetObject().Limit, lives.Count());
			Assert.Equal(MetaOffer.OfferStatus.Purchased, offer.Status.Value);
		}

		[Fact]
		public void AnActiveOffer_OpensItsWindowOnce_AndItsHUDButtonOpensItAgain_WhereItsProductIsBought()
		{
			var view = StartOffers();
			var offer = Find<MetaGradualSpecialOffer>("GradualOffer");

			// Active, it opens its window by itself, once.
			MetaWindow_SpecialOffer open = null;
			// Waits under a larger limit (600) for the manager to open the offer window by itself;
			// the window's context is the offer.
			Assert.True(RunUntil(() => (open = WindowManager.Instance.GetOpenWindow<MetaWindow_SpecialOffer>()) != null && open.state == Window.State.Opened, 600), Log());
			Assert.Same(offer, open.context);
			open.GetComponentInChildren<MetaSpecialOfferWindowPrefab>().CloseButton.onClick.Invoke();
			// After the close and sixty more frames no window has reopened, and DisplayCount is 1.
			EngineLoop.RunFrames(60);
			Assert.Null(WindowManager.Instance.GetOpenWindow<MetaWindow_SpecialOffer>());
			Assert.Equal(1, offer.DisplayCount);

			// The HUD slot holds the offer's HUD prefab, showing the offer; its button opens the offer again.
			var container = (GameObject)GetField(view, "m_prefabContainer");
			// Single requires exactly one HUD prefab in the container, counting inactive ones too.
			var hud = container.GetComponentsInChildren<MetaSpecialOfferHUDPrefab>(true).Single();
			Assert.Same(offer, hud.GetComponentInChildren<MetaSpecialOfferCountdownView>().GetObject());
			hud.Button.onClick.Invoke();
			Assert.True(RunUntil(() => (open = WindowManager.Instance.GetOpenWindow<MetaWindow_SpecialOffer>()) != null && open.state == Window.State.Opened), Log());
			Assert.Same(offer, open.context);
			// An open from the HUD button is counted in UserDisplayCount.
			Assert.Equal(1, offer.UserDisplayCount);

			// Its purchase button buys the offer's product in the store, unpaid here.
			var failed = new System.Collections.Generic.List<PurchaseMessage>();
			// PaymentsSucceed is not set in this test. The expected outcome is a Failed purchase
			// message for the offer's first IAP product, with the offer left unbought.
			ProductsController.Instance.OnPurchaseAsObservable().Subscribe(m => { if (m.State == PurchaseMessage.PurchaseState.Failed) failed.Add(m); });
			open.GetComponentInChildren<MetaSpecialOfferWindowPrefab>().PurchaseButton.onClick.Invoke();
			Assert.True(RunUntil(() => failed.Count > 0, 30), Log());
			Assert.Same(offer.IAPProducts[0], failed[0].Product);
			Assert.False(offer.Purchased);
		}

		[Fact]
		public void OffersExpireAtTheirFinish_AndAnOfferWaitsForItsCondition()
		{
			var view = StartOffers();
			var gradual = Find<MetaGradualSpecialOffer>("GradualOffer");
			var welcome = Find<MetaSpecialOffer>("WelcomeOffer");
			Assert.True(RunUntil(() => view.GetObject() == gradual, 10));
			Assert.Equal(MetaOffer.OfferStatus.ConditionsNotMet, welcome.Status.Value);

			// Unbought, the shown offer expires at its finish.
			MetaTimeManager.Instance.cheatOffset = gradual.FinishTime.Value - DateTime.Now + TimeSpan.FromMinutes(1);
			Assert.True(RunUntil(() => gradual.Status.Value == MetaOffer.OfferStatus.Expired, 10), gradual.Status.Value.ToString());
			Assert.NotNull(gradual.ExpireTime);
			EngineLoop.RunFrames(5);
			Assert.Equal(MetaOffer.OfferStatus.ConditionsNotMet, welcome.Status.Value);

			// Its condition (the first level won) makes the next offer ready, and it is shown.
			var level = MetaLevelPath.MainPath.CurrLevel;
			// Winning the current level directly, as entered free, meets the welcome offer's
			// condition without playing a board.
			level.Win(new Match3LevelContext { metaLevel = level, enteredFree = true }, true);
			Assert.True(RunUntil(() => welcome.Status.Value == MetaOffer.OfferStatus.Active, 10), welcome.Status.Value.ToString());
			Assert.True(RunUntil(() => view.GetObject() == welcome, 10));
			// localNow already includes the offset, so the welcome offer's two hours are counted
			// from the shifted clock.
			Assert.Equal(MetaTimeManager.Instance.localNow + TimeSpan.FromHours(2), welcome.FinishTime.Value, TimeSpan.FromMinutes(1));
			Assert.Equal(MetaOffer.OfferStatus.Expired, gradual.Status.Value);
		}
	}
}
