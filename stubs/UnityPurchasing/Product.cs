// Stand-in for Unity IAP's UnityEngine.Purchasing.Product, ProductDefinition, ProductMetadata, ProductType and
// ProductCollection: a product as the store describes it (its id, whether the store sells it, its price) and the
// transaction of its last purchase.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public enum ProductType
	{
		Consumable
	}

	public class ProductDefinition
	{
		internal ProductDefinition(string id, ProductType type) { this.id = id; this.type = type; }
		public string id { get; }
		internal ProductType type { get; }
	}

	public class ProductMetadata
	{
		internal ProductMetadata(decimal price, string currency) { localizedPrice = price; isoCurrencyCode = currency; }
		public decimal localizedPrice { get; }
		public string isoCurrencyCode { get; }
	}

	public class Product
	{
		internal Product(ProductDefinition definition, ProductMetadata metadata, bool availableToPurchase)
		{
			this.definition = definition; this.metadata = metadata; this.availableToPurchase = availableToPurchase;
		}
		public ProductDefinition definition { get; }
		public ProductMetadata metadata { get; }
		public bool availableToPurchase { get; }
		public string transactionID { get; internal set; }
	}

	public class ProductCollection
	{
		readonly Dictionary<string, Product> m_byId = new Dictionary<string, Product>();
		internal ProductCollection(IEnumerable<Product> products) { foreach (var p in products) m_byId[p.definition.id] = p; }
		/// <summary>The product with this id, or null when it was not configured.</summary>
		public Product WithID(string id) { return id != null && m_byId.TryGetValue(id, out var p) ? p : null; }
	}
}
