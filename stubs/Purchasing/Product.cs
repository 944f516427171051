// Stand-in for Unity IAP (UnityEngine.Purchasing, 1.x API): products as the store reports them
// to Purchaser (definition, metadata, availability, receipt) and the purchase event.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public class ProductDefinition
	{
		internal ProductDefinition(string id, string storeSpecificId)
		{
			this.id = id;
			this.storeSpecificId = storeSpecificId;
		}

		public string id { get; private set; }

		public string storeSpecificId { get; private set; }
	}

	public class ProductMetadata
	{
		internal ProductMetadata(string localizedPriceString)
		{
			this.localizedPriceString = localizedPriceString;
		}

		public string localizedPriceString { get; private set; }
	}

	public class Product
	{
		internal Product(ProductDefinition definition, ProductMetadata metadata, bool availableToPurchase)
		{
			this.definition = definition;
			this.metadata = metadata;
			this.availableToPurchase = availableToPurchase;
		}

		public ProductDefinition definition { get; private set; }

		public ProductMetadata metadata { get; private set; }

		public bool availableToPurchase { get; private set; }

		/// <summary>
		/// null until the product is bought.
		/// </summary>
		public string receipt { get; internal set; }
	}

	public class ProductCollection
	{
		readonly List<Product> all;

		internal ProductCollection(List<Product> all)
		{
			this.all = all;
		}

		/// <summary>
		/// The product with that (cross-store) id, or null.
		/// </summary>
		public Product WithID(string id)
		{
			foreach (Product p in all)
			{
				if (p.definition.id == id)
				{
					return p;
				}
			}
			return null;
		}
	}

	public class PurchaseEventArgs
	{
		internal PurchaseEventArgs(Product purchasedProduct)
		{
			this.purchasedProduct = purchasedProduct;
		}

		public Product purchasedProduct { get; private set; }
	}
}
