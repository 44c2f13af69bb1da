// Stand-in for the configuration side of Unity IAP 1.x (UnityEngine.Purchasing): ConfigurationBuilder, StandardPurchasingModule, IDs and the store names.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	// Picks the store of the platform, as Unity's standard module does; elsewhere products keep their own id.
	public class StandardPurchasingModule
	{
		private static StandardPurchasingModule _instance;

		public static StandardPurchasingModule Instance()
		{
			if (_instance == null)
			{
				_instance = new StandardPurchasingModule();
			}
			return _instance;
		}

		internal string StoreName
		{
			get
			{
				if (Application.platform == RuntimePlatform.Android)
				{
					return GooglePlay.Name;
				}
				// An OSXPlayer build takes the AppleAppStore id here; Unity IAP files macOS
				// products under MacAppStore instead.
				if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer)
				{
					return AppleAppStore.Name;
				}
				return null;
			}
		}
	}

	public static class GooglePlay
	{
		public const string Name = "GooglePlay";
	}

	public static class AppleAppStore
	{
		public const string Name = "AppleAppStore";
	}

	// Store-specific product ids, keyed by store name.
	public class IDs : IEnumerable<KeyValuePair<string, string>>
	{
		private readonly Dictionary<string, string> _idsByStore = new Dictionary<string, string>();

		public void Add(string id, params string[] stores)
		{
			for (int i = 0; i < stores.Length; i++)
			{
				_idsByStore[stores[i]] = id;
			}
		}

		internal string ForStore(string store, string defaultId)
		{
			string id;
			return store != null && _idsByStore.TryGetValue(store, out id) ? id : defaultId;
		}

		public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
		{
			return _idsByStore.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	public class ConfigurationBuilder
	{
		private readonly StandardPurchasingModule _module;
		private readonly List<ProductDefinition> _products = new List<ProductDefinition>();

		private ConfigurationBuilder(StandardPurchasingModule module)
		{
			_module = module;
		}

		internal List<ProductDefinition> Products
		{
			get { return _products; }
		}

		public static ConfigurationBuilder Instance(StandardPurchasingModule module)
		{
			return new ConfigurationBuilder(module);
		}

		public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
		{
			_products.RemoveAll(p => p.id == id);
			string storeId = storeIDs != null ? storeIDs.ForStore(_module.StoreName, id) : id;
			_products.Add(new ProductDefinition(id, storeId, type));
			return this;
		}
	}
}
