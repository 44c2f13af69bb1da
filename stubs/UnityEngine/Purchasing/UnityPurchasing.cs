// Stand-in for UnityPurchasing, IStoreController and the store extensions of Unity IAP 1.x (UnityEngine.Purchasing): the store initialises with the builder's products and answers every purchase unpaid, unless a test approves purchases.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(string productId);
	}

	public interface IStoreExtension
	{
	}

	public interface IExtensionProvider
	{
		T GetExtension<T>() where T : IStoreExtension;
	}

	public interface IAppleExtensions : IStoreExtension
	{
		void RestoreTransactions(Action<bool> callback);
	}

	public static class UnityPurchasing
	{
		// Set only by test code: purchases are then paid and reach ProcessPurchase.
		public static bool ApprovePurchasesForTests;

		// The store answers on a later frame, as a real store does.
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			List<ProductDefinition> definitions = builder.Products;
			Product[] products = new Product[definitions.Count];
			for (int i = 0; i < products.Length; i++)
			{
				// The stand-in store has no price list, so the localized price is empty.
				products[i] = new Product(definitions[i], new ProductMetadata(string.Empty));
			}
			StoreController controller = new StoreController(listener, new ProductCollection(products));
			StoreAnswer.Later(() => listener.OnInitialized(controller, controller));
		}

		private class StoreController : IStoreController, IExtensionProvider, IAppleExtensions
		{
			private readonly IStoreListener _listener;

			public ProductCollection products { get; private set; }

			public StoreController(IStoreListener listener, ProductCollection products)
			{
				_listener = listener;
				this.products = products;
			}

			public void InitiatePurchase(string productId)
			{
				Product product = products.WithID(productId);
				if (product == null)
				{
					Product unknown = new Product(new ProductDefinition(productId, productId, ProductType.Consumable), new ProductMetadata(string.Empty));
					StoreAnswer.Later(() => _listener.OnPurchaseFailed(unknown, PurchaseFailureReason.ProductUnavailable));
				}
				else if (ApprovePurchasesForTests)
				{
					StoreAnswer.Later(() => _listener.ProcessPurchase(new PurchaseEventArgs(product)));
				}
				else
				{
					StoreAnswer.Later(() => _listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined));
				}
			}

			public T GetExtension<T>() where T : IStoreExtension
			{
				return this is T extension ? extension : default(T);
			}

			// Nothing was ever paid, so there is nothing to restore.
			public void RestoreTransactions(Action<bool> callback)
			{
				StoreAnswer.Later(() => callback(false));
			}
		}
	}

	// Runs one store answer in the next frame's Update, then goes away.
	internal sealed class StoreAnswer : MonoBehaviour
	{
		private Action _answer;

		public static void Later(Action answer)
		{
			GameObject go = new GameObject("StoreAnswer");
			go.hideFlags = HideFlags.HideAndDontSave;
			go.AddComponent<StoreAnswer>()._answer = answer;
		}

		private void Update()
		{
			Destroy(gameObject);
			_answer();
		}
	}
}
