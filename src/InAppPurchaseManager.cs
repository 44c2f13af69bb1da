using UnityEngine;
using System.Collections.Generic;
using System;
using UnityEngine.Purchasing;

// Handles all purchasing;
// The app must be registered in the store in order to test this.
public class InAppPurchaseManager : SingletonBehaviour<InAppPurchaseManager>, IStoreListener
{
	// Your csv file for all the product ID and configuration
	// Columns: Id, Tier, PriceEuros, iOS, GooglePlay, AmazonApps, Units, Amount, Consumable
	public TextAsset inAppPurchasesCSVFile;
	List<Dictionary<string, string>> _database = new List<Dictionary<string, string>>();
	List<InAppProduct> _products = new List<InAppProduct>();

	public List<InAppProduct> Products {
		get {
			return _products;
		}
	}

	private static IStoreController _storeController; // The Unity Purchasing system
	private static IExtensionProvider _storeExtensionProvider; // The store-specific Purchasing subsystems

	public static Action<bool> sigOnInitialised; // Unity initialisation finish signaller

	public static Action<InAppProduct> sigOnProductPurchased;

	private string _onlineTransientId = "STORE_AUTHENTICATED";

	// Check if IAP is ready to take purchases
	public bool IsInitialized
	{
		get {
			return (_storeController != null && _storeExtensionProvider != null);
		}
	}

	#region MonoBehavior functions

	protected override void Awake() {
		base.Awake();
		if (inAppPurchasesCSVFile != null) {
			CSVTools.ParseCSV(inAppPurchasesCSVFile.text, _database);
			for (int i = 0; i < _database.Count; i++) {
				InAppProduct product = new InAppProduct (_database[i]);
				_products.Add(product);
			}
		}

		Transient.SetBool(_onlineTransientId, false);
	}

	#endregion

	void Start ()
	{
		// Begin to configure our connection to Purchasing
		Init();
	}

	public void Init()
	{
		// If we have already connected to Purchasing ...
		if (IsInitialized)
		{
			// ... we are done here.
			return;
		}

		// Create a builder, first passing in a suite of Unity provided stores.
		ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

		for (int i=0; i<_products.Count; i++) {
			InAppProduct product = _products[i];
			builder.AddProduct(product.Id, product.Type, new IDs{
				{product.PlatformId_GooglePlay, GooglePlay.Name},
			});
		}
		
		UnityPurchasing.Initialize(this, builder);
	}
	
	public InAppProduct FindProduct(string id)
	{
		for (int i=0; i<_products.Count; i++) {
			if (_products[i].Id == id) {
				return _products[i];
			}
		}

		Debug.LogError("No IAP with id="+id);
		return null;
	}
	
	#region UnityIAPStuff

	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
		Debug.Log("OnInitialized: PASS");
		
		// Overall Purchasing system, configured with products for this application.
		_storeController = controller;
		// Store specific subsystem, for accessing device-specific store features.
		_storeExtensionProvider = extensions;
		
		// Populate the product menu now that we have Products
		for (int i=0; i<_storeController.products.all.Length; i++) {
			Product product = _storeController.products.all[i];
			InAppProduct item = FindProduct(product.definition.id);
			item.StoreProduct = product;
		}

		if (sigOnInitialised != null) {
			sigOnInitialised(true);
		}

		Transient.SetBool(_onlineTransientId, true);
	}

	
	public void OnInitializeFailed(InitializationFailureReason error)
	{
		Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);

		if (sigOnInitialised != null) {
			sigOnInitialised(false);
		}
	}

	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args) {
		Debug.Log (String.Format ("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
		
		InAppProduct pur = FindProduct(args.purchasedProduct.definition.id);
		if (pur != null) {
			OnPurchaseSuccessful(pur);
		} else {
			Debug.LogError(String.Format ("No product declared as '{0}'", args.purchasedProduct.definition.id));
		}
		
		return PurchaseProcessingResult.Complete;
	}

	void OnPurchaseSuccessful(InAppProduct product)
	{
		// Unlock the appropriate content here.
		if (product.Type != ProductType.Consumable) {
			product.IsOwned = true;
		}

		if (sigOnProductPurchased != null) {
			sigOnProductPurchased( product );
		}
	}
	
	
	public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
	{
		// A product purchase attempt did not succeed. Check failureReason for more detail.
		// Consider sharing this reason with the user.
		Debug.Log(String.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
	}

	public bool TryPurchase(InAppProduct product) {
		if(!IsInitialized) {
			return false;
		}
		
		_storeController.InitiatePurchase(product.Id);
		
		return true;
	}
	
	public void ResetPurchases()
	{
		// We do not need this in the final game as we want to retain purchases
		for (int i=0; i<_products.Count; i++) {
			_products[i].IsOwned = false;
		}
	}
	
	#endregion
	
	public void RestorePurchases()
	{
		// If Purchasing has not yet been set up ...
		if (!IsInitialized)
		{
			// ... report the situation and stop restoring. Consider either waiting longer, or retrying initialization.
			Debug.Log("RestorePurchases FAIL. Not initialized.");
			return;
		}
		
		// If we are running on an Apple device ... 
		if (Application.platform == RuntimePlatform.IPhonePlayer || 
		    Application.platform == RuntimePlatform.OSXPlayer)
		{
			// ... begin restoring purchases
			Debug.Log("RestorePurchases started ...");
			
			// Fetch the Apple store-specific subsystem.
			var apple = _storeExtensionProvider.GetExtension<IAppleExtensions>();
			
			if (apple != null) {
				// Begin the asynchronous process of restoring purchases.
				apple.RestoreTransactions((result) => {
					// The first phase of restoration. Apple iOS 13 has deleted transaction history, so app cannot check if any purchases are restored.
					Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
				});
			}
		}
		else
		{
			// We are not running on an Apple device. No work is necessary to restore purchases.
			Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
		}
	}
}
