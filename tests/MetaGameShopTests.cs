/*
 * Tests buy in the shop through its buttons. The first two tests empty the DoubleFlies power-up
 * and open its refill window from the power-up's own view. With enough coins the refill is paid
 * and the window closes itself; with too few, the shop opens on coins and nothing changes. The
 * third test registers a coin pack with the test billing store and clicks its shop view twice:
 * first with failing payments, which opens an information window, then with succeeding ones, which
 * pay the coins and open the prize window.
 */
using System.Linq;
using AM.MetaSystem;
using AM.WindowSystem;
using MetaModel;
using Unity.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>The shop: a power-up's refill paid in coins, and the shop's coin pack (the shop opened from the HUD's button) bought in the store.</summary>
	public class MetaGameShopTests : MetaGameTest
	{
		/// <summary>
		/// This is the store product ID the coin pack is registered under with Billing.
		/// </summary>
		const string CoinsPackId = "coins_pack_small";

		/// <summary>MetaWindow_PowerUpPurchase as its prefab holds it: the refill's purchase view and its button.</summary>
		static void PowerUpPurchasePrefab()
		{
			var prefab = WindowPrefab<MetaWindow_PowerUpPurchase>();
			var product = Child(prefab, "Product");
			var buy = Child<Button>(product, "Buy");
			var view = product.AddComponent<MetaProductPurchaseView>();
			SetField(view, "m_purchaseButton", buy);
			var window = prefab.AddComponent<MetaWindow_PowerUpPurchase>();
			SetField(window, "m_productView", view);
			// The window's context array holds the MetaContext found on the product object after
			// the purchase view is added to it.
			SetField(window, "m_productContext", new[] { product.GetComponent<MetaContext>() });
		}

		static BoostersController DoubleFlies() { return (BoostersController)MetaControllers.Instance.Get(MetaResourceType.DoubleFlies); }

		static Button BuyButton(Window window)
		{
			var view = window.GetComponentInChildren<MetaProductPurchaseView>();
			return GetField<Button>(view, "m_purchaseButton");
		}

		[Fact]
		public void PowerUpWithNoneLeft_OffersItsRefill_WhichIsPaidInCoinsAndRaisesItsCount()
		{
			PowerUpPurchasePrefab();
			StartMeta();
			var booster = DoubleFlies();
			var refill = booster.GetObject().RefillBundle;
			// The test takes the whole count, leaving the power-up at zero before the refill.
			Assert.True(booster.Take(booster.Count()));
			var coins = Coins.Count();

			// The power-up's interact view button opens the refill's purchase window.
			Click(ViewButton<MetaResourceInteractView>("m_button", booster.GetObject()));
			var window = Opened<MetaWindow_PowerUpPurchase>();
			Assert.Same(refill, window.GetComponentInChildren<MetaProductPurchaseView>().GetObject());
			Click(BuyButton(window));

			Assert.Equal(coins - refill.ClaimCost, Coins.Count());
			// The count was zero, so afterwards it equals the refill's content amount.
			Assert.Equal(refill.Content.Single().Value, booster.Count());
			Assert.True(refill.EverPurchased);
			// The window then closes by itself.
			Assert.True(RunUntil(() => window.state == Window.State.Closed));
		}

		[Fact]
		public void RefillWithoutTheCoins_OpensTheShop_AndGivesNothing()
		{
			PowerUpPurchasePrefab();
			ShopPrefab();
			StartMeta();
			var booster = DoubleFlies();
			var refill = booster.GetObject().RefillBundle;
			Assert.True(booster.Take(booster.Count()));
			// Leaves one coin short of the cost: with a cost of 100 and 250 coins, 151 are taken
			// and 99 remain.
			Assert.True(Coins.Take(Coins.Count() - refill.ClaimCost + 1));
			var coins = Coins.Count();

			Click(ViewButton<MetaResourceInteractView>("m_button", booster.GetObject()));
			var window = Opened<MetaWindow_PowerUpPurchase>();
			Click(BuyButton(window));

			var shop = Opened<MetaWindow_Shop>();
			// The shop opens on the coins resource, pointing the player to more coins.
			Assert.Same(Coins.GetObject(), shop.GetContext().Resource);
			Assert.Equal(coins, Coins.Count());
			Assert.Equal(0, booster.Count());
			Assert.False(refill.EverPurchased);
			Assert.Equal(Window.State.Opened, window.state);
			// The refill window stays open, and its button can still be clicked.
			Assert.True(BuyButton(window).interactable);
		}

		[Fact]
		public void ShopCoinPack_IsBoughtInTheStore_AndShownInThePrizeWindow_ButNotWhileTheStoreIsUnpaid()
		{
			ShopPrefab();
			ShopPrizePrefab();
			// The pack is listed in the test store at 4.99 EUR before the meta starts.
			Billing.AddProduct(CoinsPackId, 4.99m, "EUR");
			StartMeta();
			var pack = Find<MetaIAPProduct>("CoinsPackSmall");
			// Frames run until the store listener is initialized and the pack is active.
			Assert.True(RunUntil(() => IAPStoreListener.Initialized && pack.Active));
			var coins = Coins.Count();

			Click(ViewButton<MetaOpenShopWindowView>("m_button"));
			var shop = Opened<MetaWindow_Shop>();
			RunSeconds(1);
			var view = GetField<MetaContainer>(shop, "m_metaCoinsContainer").gameObject.Descendants().OfComponent<MetaIAPProductPurchaseView>()
				.FirstOrDefault(v => v.GetObject() == pack && v.gameObject.activeInHierarchy);
			Assert.True(view != null, "the coin pack is not listed" + Log());
			var buy = GetField<Button>(view, "m_purchaseButton");

			// Until PaymentsSucceed is set, the store refuses payment: an information window
			// opens, no coins are given and no prize window appears.
			Click(buy);
			var failed = Opened<MetaWindow_SimpleInformation>();
			Assert.Equal(coins, Coins.Count());
			Assert.Null(WindowManager.Instance.GetOpenWindow<MetaWindow_ShopPrize>());
			Close(failed);

			Billing.PaymentsSucceed = true;
			Click(buy);
			var prize = Opened<MetaWindow_ShopPrize>();
			Assert.Equal(coins + pack.Content.Single().Value, Coins.Count());
			Assert.Same(pack, ((ShopPrizeWindowContext)prize.context).Product);
			// The prize window's container shows the pack's single content entry itself.
			Assert.Same(pack.Content.Single(), GetField<MetaContainer>(prize, "m_objectsContainer").Contents.Single().GetObject());
		}
	}
}
