// Stand-in for Unity IAP (UnityEngine.Purchasing, 1.x API): UnityPurchasing.Initialize and the
// store it connects to. There is no store account here: Initialize reports every configured
// product as available, with no price known (an empty price string); a purchase answers
// OnPurchaseFailed (payment declined); a restore finds nothing to restore. Only a test's own
// call to TestMarkPaid makes the next purchase of that product go through to ProcessPurchase,
// with a receipt that CrossPlatformValidator refuses like any other. EngineHost.Reset forgets
// such marks.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public static class UnityPurchasing
	{
		static readonly HashSet<string> testPaid = new HashSet<string>();
		static int transactionCount;

		static UnityPurchasing()
		{
			EngineHost.ResetHooks += () => testPaid.Clear();
		}

		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			if (builder.products.Count == 0)
			{
				listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
				return;
			}
			List<Product> products = new List<Product>();
			foreach (ProductDefinition definition in builder.products)
			{
				products.Add(new Product(definition, new ProductMetadata(string.Empty), true));
			}
			StandInStore store = new StandInStore(listener, new ProductCollection(products));
			listener.OnInitialized(store, store);
		}

		/// <summary>
		/// Tests only: the next purchase of this product (cross-store id) is paid.
		/// </summary>
		public static void TestMarkPaid(string productId)
		{
			testPaid.Add(productId);
		}

		internal static bool TakePaid(string productId)
		{
			return testPaid.Remove(productId);
		}

		internal static string NewReceipt(Product product)
		{
			transactionCount++;
			return "{\"Store\":\"StandIn\",\"TransactionID\":\"standin." + transactionCount + "\",\"ProductID\":\"" + product.definition.storeSpecificId + "\",\"Payload\":\"\"}";
		}

		class StandInStore : IStoreController, IExtensionProvider, IAppleExtensions
		{
			readonly IStoreListener listener;

			public StandInStore(IStoreListener listener, ProductCollection products)
			{
				this.listener = listener;
				this.products = products;
			}

			public ProductCollection products { get; private set; }

			public void InitiatePurchase(Product product)
			{
				if (product != null && TakePaid(product.definition.id))
				{
					product.receipt = NewReceipt(product);
					listener.ProcessPurchase(new PurchaseEventArgs(product));
				}
				else
				{
					listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
				}
			}

			public T GetExtension<T>() where T : IStoreExtension
			{
				return this is T extension ? extension : default(T);
			}

			/// <summary>
			/// Nothing was bought on this device, so no ProcessPurchase follows.
			/// </summary>
			public void RestoreTransactions(Action<bool> callback)
			{
				callback(true);
			}
		}
	}
}
