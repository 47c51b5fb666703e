// Stand-in for Unity IAP's set-up and store calls: ConfigurationBuilder, StandardPurchasingModule, UnityPurchasing,
// IStoreListener, IStoreController, IExtensionProvider and their argument types. The store behind them is the billing
// stand-in (Billing.cs). Initialize answers the listener on the next frame: OnInitialized with every configured product
// (available to purchase when the store sells it, with its price), or OnInitializeFailed when the store sells none. A
// purchase answers on the next frame: ProcessPurchase with a new transaction id when paid, else OnPurchaseFailed.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
	public enum InitializationFailureReason
	{
		NoProductsAvailable
	}

	public enum PurchaseProcessingResult
	{
		Complete
	}

	public class PurchaseEventArgs
	{
		internal PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }
		public Product purchasedProduct { get; }
	}

	public interface IExtensionProvider
	{
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(string productId);
	}

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
	}

	public interface IPurchasingModule
	{
	}

	public class StandardPurchasingModule : IPurchasingModule
	{
		static readonly StandardPurchasingModule s_instance = new StandardPurchasingModule();
		StandardPurchasingModule() { }
		public static StandardPurchasingModule Instance() { return s_instance; }
	}

	public class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> m_products = new List<ProductDefinition>();
		ConfigurationBuilder() { }
		public static ConfigurationBuilder Instance(IPurchasingModule module) { return new ConfigurationBuilder(); }

		/// <summary>Adds a product by its store id (a second add of the same id is ignored).</summary>
		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			if (!string.IsNullOrEmpty(id) && m_products.All(p => p.id != id)) m_products.Add(new ProductDefinition(id, type));
			return this;
		}
	}

	public static class UnityPurchasing
	{
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			var definitions = builder.m_products.ToList();
			EngineLoop.Post(() =>
			{
				var products = definitions.Select(d => Billing.Describe(d)).ToList();
				if (!products.Any(p => p.availableToPurchase)) { listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable); return; }
				listener.OnInitialized(new StoreController(listener, new ProductCollection(products)), new ExtensionProvider());
			});
		}

		class ExtensionProvider : IExtensionProvider { }

		class StoreController : IStoreController
		{
			readonly IStoreListener m_listener;
			public StoreController(IStoreListener listener, ProductCollection products) { m_listener = listener; this.products = products; }
			public ProductCollection products { get; }

			public void InitiatePurchase(string productId)
			{
				var product = products.WithID(productId);
				bool paid = Billing.PaymentsSucceed;
				EngineLoop.Post(() =>
				{
					if (product == null || !product.availableToPurchase) { m_listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable); return; }
					if (!paid) { m_listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined); return; }
					product.transactionID = Billing.NextTransactionId();
					m_listener.ProcessPurchase(new PurchaseEventArgs(product));
				});
			}
		}
	}
}
