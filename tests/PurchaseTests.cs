/*
 * Buys products through ProductsController with fake store Billing. StartWithStore registers the
 * coins pack at 4.99 EUR, starts the meta system, records every purchase message in m_messages and
 * waits until the store listener is ready and the pack is active. Buy subscribes to a single
 * purchase and waits for its first state after Performed. Tests then read the final failure reason
 * from m_messages. The tests cover coin products, refusals of a repeated one-time purchase and of
 * a purchase without enough coins, unpaid IAP, a paid IAP being counted and synced, and a product
 * the store does not sell.
 */
using System.Collections.Generic;
using System.Linq;
using MetaModel;
using UniRx;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;
using State = PurchaseMessage.PurchaseState;

namespace Game.Tests
{
	/// <summary>Buying through ProductsController: coin products paid from the player's coins, IAP products through the store.</summary>
	public class PurchaseTests : BackendTestBase
	{
		const string CoinsPackId = "coins_pack_small";

		/// <summary>
		/// Filled by the subscription in StartWithStore, so tests can read FailureReason from the
		/// last message.
		/// </summary>
		readonly List<PurchaseMessage> m_messages = new List<PurchaseMessage>();

		/// <summary>
		/// The cast throws if the object with that MetaID is not a T.
		/// </summary>
		static T Product<T>(string metaID) where T : MetaProduct { return (T)Meta.Instance.FindObject(metaID); }

		static int Coins => MetaControllers.Instance.Coins.Count();
		static int Hammers => ((MetaResource)Meta.Instance.FindObject("PU_Parrot")).Count;

		/// <summary>The game starts with the store selling the coins pack.</summary>
		void StartWithStore()
		{
			Billing.AddProduct(CoinsPackId, 4.99m, "EUR");
			StartMeta();
			ProductsController.Instance.OnPurchaseAsObservable().Subscribe(m_messages.Add);
			Assert.True(RunUntil(() => IAPStoreListener.Initialized && Product<MetaIAPProduct>("CoinsPackSmall").Active));
		}

		List<State> Buy(MetaProduct product)
		{
			var states = new List<State>();
			using (ProductsController.Instance.PurchaseAsObservable(product).Subscribe(states.Add))
				Assert.True(RunUntil(() => states.Count > 0 && states.Last() != State.Performed, 300));
			EngineLoop.RunFrames(3);
			return states;
		}

		[Fact]
		public void CoinProduct_IsPaidFromCoins_AndGranted()
		{
			StartWithStore();
			var product = Product<MetaProduct>("HammerRefill");
			Assert.Equal(new[] { State.Performed, State.Succeeded }, Buy(product));
			// 500 − 300 = 200 coins, and the hammers rise to 4.
			Assert.Equal(200, Coins);
			Assert.Equal(4, Hammers);
			Assert.True(product.EverPurchased);
		}

		[Fact]
		public void Purchase_IsRefused_ForAOneTimeProductBoughtBefore_AndWithoutTheCoins_WhichOpensTheShop()
		{
			StartWithStore();
			var once = Product<MetaProduct>("HammerOneTimeOffer");
			Assert.Equal(new[] { State.Performed, State.Succeeded }, Buy(once));
			// A one-time product bought again fails as DuplicateTransaction. 500 − 400 shows it
			// cost 100 coins the first time.
			Assert.Equal(new[] { State.Performed, State.Failed }, Buy(once));
			Assert.Equal(PurchaseFailureReason.DuplicateTransaction, m_messages.Last().FailureReason);
			Assert.Equal((400, 4), (Coins, Hammers));

			// 30 coins is below the refill's cost of 300, so the purchase is declined and the shop
			// opens.
			MetaControllers.Instance.Coins.GetObject().Count = 30;
			Assert.Equal(new[] { State.Performed, State.Failed }, Buy(Product<MetaProduct>("HammerRefill")));
			Assert.Equal(PurchaseFailureReason.PaymentDeclined, m_messages.Last().FailureReason);
			Assert.Equal((30, 4), (Coins, Hammers));
			Assert.NotNull(AM.WindowSystem.WindowManager.Instance.GetOpenWindow<MetaWindow_Shop>());
		}

		[Fact]
		public void IAPProduct_GoesToTheStore_AndFailsUnpaid()
		{
			StartWithStore();
			var pack = Product<MetaIAPProduct>("CoinsPackSmall");
			Assert.Equal("4.99", pack.PriceText);
			Assert.Equal("EUR", pack.PriceCurrencyText);
			// Without PaymentsSucceed the store declines the payment: no coins are granted and the
			// IAP count stays 0.
			Assert.Equal(new[] { State.Performed, State.Failed }, Buy(pack));
			Assert.Equal(PurchaseFailureReason.PaymentDeclined, m_messages.Last().FailureReason);
			Assert.Equal(500, Coins);
			Assert.Equal(0, MetaPreferences.Instance.IAPPurchaseCount);
		}

		[Fact]
		public void PaidIAPProduct_IsGrantedOnce_CountedAndSynced()
		{
			StartWithStore();
			StartBackend();
			SignInAndSync();
			// With payments succeeding, the pack adds 1000 coins (500 to 1500) and is counted and
			// reported once.
			Billing.PaymentsSucceed = true;
			var pack = Product<MetaIAPProduct>("CoinsPackSmall");
			Assert.Equal(new[] { State.Performed, State.Succeeded }, Buy(pack));
			EngineLoop.RunFrames(30);
			Assert.Equal(1500, Coins);
			Assert.Equal(1, MetaPreferences.Instance.IAPPurchaseCount);
			Assert.Equal(1, m_messages.Count(m => m.State == State.Succeeded));
			Assert.Same(pack, ProductsController.Instance.LastPurchasedIapProduct);
			// Waits until the synced cloud data shows the purchase count of 1.
			Assert.True(RunUntil(() => CloudMeta().monetization.iapPurchaseCount == 1));
		}

		[Fact]
		public void IAPProduct_TheStoreDoesNotSell_StaysUnavailable()
		{
			// The coins pack is never added to Billing, so even with payments succeeding it fails
			// as ProductUnavailable.
			StartMeta();
			ProductsController.Instance.OnPurchaseAsObservable().Subscribe(m_messages.Add);
			Assert.True(RunUntil(() => IAPStoreListener.Initialized));
			EngineLoop.RunFrames(3);
			Billing.PaymentsSucceed = true;
			Assert.Equal(new[] { State.Performed, State.Failed }, Buy(Product<MetaIAPProduct>("CoinsPackSmall")));
			Assert.Equal(PurchaseFailureReason.ProductUnavailable, m_messages.Last().FailureReason);
			Assert.Equal(500, Coins);
		}
	}
}
