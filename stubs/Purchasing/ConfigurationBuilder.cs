// Stand-in for Unity IAP (UnityEngine.Purchasing, 1.x API): the product catalogue as Purchaser
// builds it (ConfigurationBuilder, StandardPurchasingModule, IDs and the store names).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public class StandardPurchasingModule : IPurchasingModule
	{
		public static StandardPurchasingModule Instance()
		{
			return new StandardPurchasingModule();
		}
	}

	public class AppleAppStore
	{
		public const string Name = "AppleAppStore";
	}

	public class GooglePlay
	{
		public const string Name = "GooglePlay";
	}

	/// <summary>
	/// Store-specific ids of one product: store name to id.
	/// </summary>
	public class IDs : IEnumerable<KeyValuePair<string, string>>
	{
		readonly Dictionary<string, string> idByStore = new Dictionary<string, string>();

		public void Add(string id, params string[] stores)
		{
			foreach (string store in stores)
			{
				idByStore[store] = id;
			}
		}

		internal string IdFor(string store)
		{
			string id;
			return store != null && idByStore.TryGetValue(store, out id) ? id : null;
		}

		public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
		{
			return idByStore.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	public class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

		ConfigurationBuilder()
		{
		}

		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
		{
			return new ConfigurationBuilder();
		}

		/// <summary>
		/// The product's store-specific id is the one given for the store of this platform
		/// (App Store on iPhone and Mac players, Google Play on Android), else the plain id.
		/// </summary>
		public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
		{
			string storeSpecificId = storeIDs != null ? storeIDs.IdFor(CurrentStore()) : null;
			products.Add(new ProductDefinition(id, storeSpecificId ?? id));
			return this;
		}

		static string CurrentStore()
		{
			switch (Application.platform)
			{
				case RuntimePlatform.IPhonePlayer:
				case RuntimePlatform.OSXPlayer:
					return AppleAppStore.Name;
				case RuntimePlatform.Android:
					return GooglePlay.Name;
				default:
					return null;
			}
		}
	}
}
