/*
 * Holds one vehicle's catalogue data, parsed from a CSV row, together with its saved progress:
 * purchased, maximised and lifetime takedowns, each stored under a key built from the vehicle id.
 * The constructor reads those keys back, works out the lock state and subscribes to PrefsManager
 * change signals, so a key changed elsewhere is reapplied through the matching property setter.
 * The setters write a value back and raise their per-vehicle signal only when it differs. Missile
 * level, boost level and per-race takedowns live only in memory.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class VehicleInfo
{
	public VehicleInfo(Dictionary<string, string> row)
	{
		// Each indexer throws KeyNotFoundException when the row lacks that column, and each Parse
		// throws on text that is not a number, so every column read here must be present and
		// numeric where parsed.
		_id = row["Id"];

		// Stats are stored in the CSV as tenths: a Speed cell of "75" becomes 7.5.
		float floatScaler = 10f;
		_acceleration = float.Parse(row["Acceleration"]) / floatScaler;
		_speed = float.Parse(row["Speed"]) / floatScaler;
		_handling = float.Parse(row["Handling"]) / floatScaler;
		_strength = float.Parse(row["Strength"]) / floatScaler;
		_cost = int.Parse(row["Cost"]);
		_tier = int.Parse(row["Tier"]);
		_maxBump = int.Parse(row["MaxBump"]);
		_maxCost = int.Parse(row["MaxCost"]);
		_missileCost = int.Parse(row["MissileCost"]);
		_boostCost = int.Parse(row["BoostCost"]);

		// Only the exact, case-sensitive text "Yes" sets the flag; "yes", "Y" or an empty cell
		// give false.
		_inDemo = (row["InDemo"] == "Yes");
		_takedownsToUnlock = int.Parse(row["TakedownsToUnlock"]);
		_isPlayerDefault = (row["PlayerDefault"] == "Yes");

		// Keys are the id plus a suffix, e.g. id "Car1" gives "Car1_PURCHASED"; the setters below
		// rebuild the same strings inline, so the suffixes must stay in step.
		_isPurchasedPrefsId = _id + "_PURCHASED";
		_isMaximisedPrefsId = _id + "_MAXIMISED";
		_takedownsPrefsId = _id + "_TAKEDOWNS";

		// Non-purchasable vehicels are always unlocked
		if(_cost == 0)
		{
			_isPurchased = true;
		}
		else
		{
			_isPurchased = PrefsManager.GetSecuredBool(_isPurchasedPrefsId, false);
		}
		_isMaximised = PrefsManager.GetSecuredBool(_isMaximisedPrefsId, false);
		_takedowns = PrefsManager.GetSecuredInt(_takedownsPrefsId, 0);
		// Locked while lifetime takedowns are below the threshold, so a threshold of 0 starts
		// unlocked; IsLocked still reports false for a purchased vehicle.
		_isLocked = (_takedowns < _takedownsToUnlock);

		// Needs VehicleManager.Instance and its VehicleSetups to be usable before any VehicleInfo
		// is built; an id with no setup leaves _vehicleSetup null.
		_vehicleSetup = VehicleManager.Instance.GetVehicleSetup(_id);
		_icon = Resources.Load<Sprite>("Textures/Vehicles/" + _id);

		RaceManager.sigPlayerStarted += OnRaceStart;

		PrefsManager.AddChangedSignal(_isPurchasedPrefsId, OnPrefsValueChanged);
		PrefsManager.AddChangedSignal(_isMaximisedPrefsId, OnPrefsValueChanged);
		PrefsManager.AddChangedSignal(_takedownsPrefsId, OnPrefsValueChanged);
	}

	// Properties
	public string Id
	{
		get { return _id; }
	}

	public float Acceleration
	{
		get { return _acceleration; }
	}

	public float Speed
	{
		get { return _speed; }
	}

	public float Handling
	{
		get { return _handling; }
	}

	public float Strength
	{
		get { return _strength; }
	}

	public int Cost
	{
		get { return _cost; }
	}

	public int Tier
	{
		get { return _tier; }
	}

	public int MaxBump
	{
		get { return _maxBump; }
	}

	public int MaxCost
	{
		get { return _maxCost; }
	}

	public int MissileCost
	{
		get { return _missileCost; }
	}

	public int BoostCost
	{
		get { return _boostCost; }
	}

	public int MissileLevel
	{
		get { return _missileLevel;  }
		set { SetMissileLevel(value); }
	}

	public int BoostLevel
	{
		get { return _boostLevel;  }
		set { SetBoostLevel(value); }
	}

	public bool InDemo
	{
		get { return _inDemo; }
	}

	public int TakedownsToUnlock
	{
		get { return _takedownsToUnlock; }
	}

	public int TakedownsThisRace
	{
		get { return _takedownsThisRace; }
		set { _takedownsThisRace = value; }
	}


	public int TakedownsRemaining
	{
		// Clamped at zero once the threshold is met or passed, e.g. 5 needed and 7 done gives 0,
		// not -2.
		get { return Mathf.Max(0, _takedownsToUnlock - Takedowns); }
	}

	public bool IsPlayerDefault
	{
		get { return _isPlayerDefault; }
	}

	public int Index
	{
		get { return _index; }
		set { _index = value; }
	}

	public VehicleSetup VehicleSetup
	{
		get { return _vehicleSetup; }
	}

	public Sprite Icon
	{
		get { return _icon; }
	}

	public bool IsPurchased
	{
		get { return _isPurchased; }
		set
		{
			// A free vehicle (Cost 0) can never be un-purchased, which keeps the constructor's
			// rule; setting true on it does nothing because it already is.
			if(!value && Cost == 0)
			{
				return;
			}

			// Persisting and signalling only on a real change means that re-reading a key this
			// setter just wrote, through OnPrefsValueChanged, stops here instead of repeating.
			if(_isPurchased != value)
			{
				_isPurchased = value;
				PrefsManager.SetSecuredBool(_id + "_PURCHASED", _isPurchased);
				if(sigPurchased != null)
				{
					sigPurchased(this);
				}
			}
		}
	}

	public bool IsMaximised
	{
		get { return _isMaximised; }
		set
		{
			if(_isMaximised != value)
			{
				_isMaximised = value;
				PrefsManager.SetSecuredBool(_id + "_MAXIMISED", _isMaximised);
				if(sigMaximised != null)
				{
					sigMaximised(this);
				}
			}
		}
	}

	public int Takedowns
	{
		get { return _takedowns; }
		set
		{
			if(_takedowns != value)
			{
				_takedowns = value;
				PrefsManager.SetSecuredInt(_id + "_TAKEDOWNS", _takedowns);

				// sigTakedown fires before the unlock check, so its listeners may still see the
				// vehicle locked on the takedown that unlocks it; lowering the count never
				// relocks.
				if(sigTakedown != null)
				{
					sigTakedown(this);
				}

				// Unlocks once the count reaches the threshold, also when it skips past it.
				if(_takedowns >= _takedownsToUnlock)
				{
					IsLocked = false;
				}
			}
		}
	}

	public bool IsLocked
	{
		// Purchasing overrides the takedown lock: a bought vehicle reads as unlocked even while
		// _isLocked stays true.
		get { return (_isLocked && !_isPurchased); }
		set
		{
			// Compares and sets the raw flag rather than the combined getter, and sigUnlocked
			// fires on any change, including the relock done by VehicleManager.ResetAll.
			if(_isLocked != value)
			{
				_isLocked = value;

				if(sigUnlocked != null)
				{
					sigUnlocked(this);
				}
			}
		}
	}

	// Methods
	public string GetLocalizedPrice()
	{
		// Returns an empty string for free vehicles and when no in-app product matches the id.
		string price = string.Empty;
		if(_cost > 0)
		{
			InAppProduct product = InAppPurchaseManager.Instance.FindProduct(_id);
			if(product != null)
			{
				price = product.LocalizedPrice;
			}
		}

		return price;
	}

	// Slots
	void OnPrefsValueChanged(string id)
	{
		// Each stored value is applied through its property, so signals and lock updates run just
		// as they do for a local change.
		if(id == _isPurchasedPrefsId)
		{
			IsPurchased = PrefsManager.GetSecuredBool(_isPurchasedPrefsId, false);
		}

		if(id == _isMaximisedPrefsId)
		{
			IsMaximised = PrefsManager.GetSecuredBool(_isMaximisedPrefsId, false);
		}

		if(id == _takedownsPrefsId)
		{
			Takedowns = PrefsManager.GetSecuredInt(_takedownsPrefsId, 0);
		}
	}

	void OnRaceStart(VehicleProxy playerProxy)
	{
		_takedownsThisRace = 0;
	}

	void SetMissileLevel(int level) 
	{
		if (_missileLevel != level) 
		{
			_missileLevel = level;
			if (sigMissileLevel != null) 
			{
				sigMissileLevel(this);
			}
		}
	}
	 
	void SetBoostLevel(int level) 
	{
		if (_boostLevel != level) 
		{
			_boostLevel = level;
			if (sigBoostLevel != null) 
			{
				sigBoostLevel(this);
			}
		}
	}
		
	// Signals
	public Action<VehicleInfo> sigPurchased;
	public Action<VehicleInfo> sigMaximised;
	public Action<VehicleInfo> sigBoostLevel;
	public Action<VehicleInfo> sigMissileLevel;
	public Action<VehicleInfo> sigTakedown;
	public Action<VehicleInfo> sigUnlocked;
	
	// Data
	[SerializeField] string _id;
	[SerializeField] float _acceleration;
	[SerializeField] float _speed;
	[SerializeField] float _handling;
	[SerializeField] float _strength;
	[SerializeField] int _cost;
	[SerializeField] int _tier;
	[SerializeField] int _maxBump;
	[SerializeField] int _maxCost;
	[SerializeField] int _missileCost;
	[SerializeField] int _boostCost;
	[SerializeField] int _missileLevel;
	[SerializeField] int _boostLevel;
	[SerializeField] bool _isPurchased;
	[SerializeField] bool _isMaximised;
	[SerializeField] int _takedowns;
	[SerializeField] bool _isLocked;
	[SerializeField] bool _inDemo;
	[SerializeField] int _takedownsToUnlock;
	[SerializeField] int _takedownsThisRace;
	[SerializeField] bool _isPlayerDefault;
	[SerializeField] int _index;
	[SerializeField] VehicleSetup _vehicleSetup;
	[SerializeField] Sprite _icon;

	string _isPurchasedPrefsId;
	string _isMaximisedPrefsId;
	string _takedownsPrefsId;
}
