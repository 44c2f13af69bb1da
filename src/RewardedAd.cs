using UnityEngine;
using System.Collections.Generic;
using System;

// Handles all Rewarded Ads;
// Data is loaded from an external CSV;
[Serializable]
public class RewardedAd {
	[SerializeField]
	private string _id;
	
	// Curency Type
	[SerializeField]
	private string _units; // Coins, Diamond, etc..
	
	// Curency Ammount
	[SerializeField]
	private int _amount; // Ammount of units given given for this reward.
	
	public RewardedAd(Dictionary<string, string> row)
	{
		_id = row["Id"];
		_units = row["Units"];
		_amount = int.Parse(row["Amount"]);
	}

	public string Id
	{
		get { return _id; }
	}
	
	public string Units
	{
		get { return _units; }
	}
	
	public int Amount
	{
		get { return _amount; }
	}
}
