// Stand-in for the store behind Unity IAP (Google Play billing), not rebuilt, and the one class Unity IAP itself doesn't
// have: a start or a test puts products in the store (with their prices) and may set PaymentsSucceed. Until a test's own
// call sets it, the store answers unpaid: every purchase fails with PaymentDeclined.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public static class Billing
	{
		static readonly Dictionary<string, ProductMetadata> s_catalog = new Dictionary<string, ProductMetadata>();
		static int s_lastTransaction;

		/// <summary>Whether the store takes payment: false (unpaid) until a test sets it.</summary>
		public static bool PaymentsSucceed { get; set; }

		/// <summary>Puts a product in the store, or reprices it; a store initialized later sells it.</summary>
		public static void AddProduct(string productId, decimal price, string isoCurrencyCode)
		{
			if (string.IsNullOrEmpty(productId)) throw new System.ArgumentException("A product needs an id", nameof(productId));
			s_catalog[productId] = new ProductMetadata(price, isoCurrencyCode);
		}

		/// <summary>Empties the store and goes back to unpaid.</summary>
		public static void Reset()
		{
			s_catalog.Clear();
			PaymentsSucceed = false;
		}

		// A configured product as the store describes it: sold with its price, or unavailable.
		internal static Product Describe(ProductDefinition definition)
		{
			bool sold = s_catalog.TryGetValue(definition.id, out var metadata);
			return new Product(definition, sold ? metadata : new ProductMetadata(0m, ""), sold);
		}

		internal static string NextTransactionId() { return "GPA." + (++s_lastTransaction).ToString("D4"); }
	}
}
