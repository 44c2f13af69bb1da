using UnityEngine;
using System.Collections.Generic;
using System;
using UnityEngine.Purchasing;

public class InAppProduct
{
	private string _id;
	
	private string _titleId; // The item will use the same id as the product to externalize its info.
	
	private string _descId; // The item will use the same id as the product plus _DESC as a description.
	
	private int _tier; // Items are grouped by tiers.
	
	private float _defaultCost; // In case we cannot connect with App store.
	
	private string _platformId_iOS; // The id for AppStore.
	
	private string _platformId_GooglePlay; // The id for GooglePlay.
	
	private string _platformId_AmazonApps; // The id for AmazonApps.
	
	private ProductType _type;
	
	private bool _isOwned = false;
	
	private Product _storeProduct;

	public Action<InAppProduct,bool> sigOwnedChanged;

	// Curency Type
	private string _units;      // Coins, Diamond, etc..
	
	// Curency Ammount
	private int _amount;        // Ammount of units given given for this purtchase.
	
	public InAppProduct(Dictionary<string, string> row)
	{
		_id = row["Id"];
		_titleId = _id;
		_descId = _id+"_DESC";
		_tier = int.Parse(row["Tier"]);
		_defaultCost = float.Parse(row["PriceEuros"]);
		_platformId_iOS = row["iOS"];
		_platformId_GooglePlay = row["GooglePlay"];
		_platformId_AmazonApps = row["AmazonApps"];
		
		_units = row["Units"];
		_amount = int.Parse(row["Amount"]);

		_type = row["Consumable"] == "yes" ? ProductType.Consumable : ProductType.NonConsumable;
		
		_isOwned = PrefsManager.GetSecuredBool(_id+"_PURCHASED", false);
	}

	public string Id
	{
		get { return _id; }
	}
	public string TitleId
	{
		get { return _titleId; }
	}
	
	public string DescId
	{
		get { return _descId; }
	}
	
	public int Tier
	{
		get { return _tier; }
	}
	
	public float DefaultCost
	{
		get { return _defaultCost; }
	}
	
	public string PlatformId_iOS
	{
		get { return _platformId_iOS; }
	}
	
	public string PlatformId_GooglePlay
	{
		get { return _platformId_GooglePlay; }
	}
	
	public string PlatformId_AmazonApps
	{
		get { return _platformId_AmazonApps; }
	}

	public ProductType Type
	{
		get { return _type; }
	}

	public string Units
	{
		get { return _units; }
	}

	public int Amount
	{
		get { return _amount; }
	}

	public bool IsOwned
	{
		get { return _isOwned; }
		set { SetOwned(value); }
	}

	public Product StoreProduct
	{
		get { return _storeProduct; }
		set { SetStoreProduct(value); }
	}
	
	public void SetStoreProduct(Product storeProduct)
	{
		_storeProduct = storeProduct;
	}

	public string LocalizedPrice
	{
		get
		{
			// Return the price localized if available, otherwise use default
			return _storeProduct != null && !string.IsNullOrEmpty(_storeProduct.metadata.localizedPriceString) ? _storeProduct.metadata.localizedPriceString : "€"+_defaultCost.ToString("F2");
		}
	}
	
	void SetOwned(bool isOwned)
	{
		if (_isOwned != isOwned) {
			_isOwned = isOwned;
			PrefsManager.SetSecuredBool(_id+"_PURCHASED", isOwned);
			if (sigOwnedChanged != null) {
				sigOwnedChanged(this, _isOwned);
			}
		}
	}
}
