/*
 * Builds the vehicle catalogue from a CSV asset, with one VehicleInfo per row sorted by Cost, and
 * keeps the raw rows for per-id lookups. Each vehicle's signals are relayed through static
 * signals, which also update stats, achievements and Transient counters. Every FixedUpdate, a
 * pooled proxy gets a pooled physics object while its distance lies inside a band around the focus
 * proxy and loses it outside that band. A removed physics object is moved off-world and returned
 * to the pool two fixed steps later, and vehicles queued for respawn go to GameManager at the
 * start of the next step.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public enum VehicleStatType
{
	Speed,
	Acceleration,
	Handling,
	Strength
}

public class VehicleManager : SingletonBehaviour<VehicleManager>
{
	public Transform worldRoot;

	public VehicleProxy focusProxy;
	public TextAsset vehicleDatabaseCSV;

	public List<VehicleProxySetup> proxySetups = new List<VehicleProxySetup>();
	/// <summary>
	/// Built in Awake from proxySetups, keyed by each setup's name; a later duplicate name replaces
	/// an earlier one.
	/// </summary>
	Dictionary<string, VehicleProxySetup> _setupLookup = new Dictionary<string, VehicleProxySetup>();

	List<VehicleProxy> _activeProxies = new List<VehicleProxy>();
	List<VehiclePhysics> _activePhysics = new List<VehiclePhysics>();

	/// <summary>
	/// Raw CSV rows, parsed separately from the VehicleInfo list and searched by their Id column
	/// for the per-id getters below.
	/// </summary>
	List<Dictionary<string, string>> _vehicleDatabase = new List<Dictionary<string, string>>();
	[SerializeField] List<VehicleInfo> _vehicleInfos = new List<VehicleInfo>();
	[SerializeField] int _maxMissileLevel = 5;
	[SerializeField] int _maxBoostLevel = 5;

	/// <summary>
	/// Number of fixed steps each parked physics object has spent off-world; entries are added and
	/// removed together with _purgatory.
	/// </summary>
	Dictionary<VehiclePhysics, int> _purgatoryTime = new Dictionary<VehiclePhysics, int>();
	List<VehiclePhysics> _purgatory = new List<VehiclePhysics>();

	// Accessors
	public List<VehicleProxy> ActiveProxies
	{
		get { return _activeProxies; }
	}

	public List<VehiclePhysics> ActivePhysics
	{
		get { return _activePhysics; }
	}

	public List<Dictionary<string, string>> VehicleDatabase
	{
		get { return _vehicleDatabase; }
	}

	public List<VehicleInfo> VehicleInfos
	{
		get { return _vehicleInfos; }
	}

	public int MaxMissileLevel
	{
		get { return _maxMissileLevel; }
	}

	public int MaxBoostLevel
	{
		get { return _maxBoostLevel; }
	}

	// Core
	protected override void Awake()
	{
		base.Awake();
		for(int i = 0; i < proxySetups.Count; ++i)
		{
			VehicleProxySetup vps = proxySetups[i];
			_setupLookup[vps.name] = vps;
		}

		if(vehicleDatabaseCSV != null)
		{
			// Comes after base.Awake because each VehicleInfo constructor looks up its setup
			// through VehicleManager.Instance; the same CSV text is then parsed a second time into
			// the raw rows.
			LoadVehicleInfos();
			CSVTools.ParseCSV(vehicleDatabaseCSV.text, _vehicleDatabase);
		}

		UpdateVehicleTransients();
	}

	void LoadVehicleInfos()
	{
		List<Dictionary<string, string>> vehicleInfoTable = new List<Dictionary<string, string>>();
		CSVTools.ParseCSV(vehicleDatabaseCSV.text, vehicleInfoTable);

		foreach(Dictionary<string, string> row in vehicleInfoTable)
		{
			// Create instance
			VehicleInfo vehicleInfo = new VehicleInfo(row);
			_vehicleInfos.Add(vehicleInfo);

			// Subscribe to events
			vehicleInfo.sigPurchased += OnVehiclePurchased;
			vehicleInfo.sigUnlocked += OnVehicleUnlocked;
			vehicleInfo.sigMaximised += OnVehicleMaximised;
			vehicleInfo.sigBoostLevel += OnBoostLevelChanged;
			vehicleInfo.sigMissileLevel += OnMissileLevelChanged;
		}

		// Sort by price
		_vehicleInfos.Sort(delegate(VehicleInfo info1, VehicleInfo info2) {
			// List.Sort is not stable, so vehicles with the same Cost can land in any order among
			// themselves, and their Index values follow that order.
			return info1.Cost.CompareTo(info2.Cost);
		});

		// And assign indicies
		for(int i = 0; i < _vehicleInfos.Count; ++i)
		{
			// Index is the position in cost order, e.g. costs 0, 300 and 150 get indices 0, 2 and
			// 1.
			_vehicleInfos[i].Index = i;
		}
	}

	public VehicleInfo GetVehicleInfo(string id)
	{
		// Linear search that returns the first match; it logs and returns null when no vehicle has
		// the id.
		VehicleInfo vehicleInfo = null;
		for(int i = 0; i < _vehicleInfos.Count; ++i)
		{
			if(_vehicleInfos[i].Id == id)
			{
				vehicleInfo = _vehicleInfos[i];
				break;
			}
		}

		if(vehicleInfo == null)
		{
			Debug.LogFormat("VehicleManager: Could not find VehicleInfo for {0}", id);
		}

		return vehicleInfo;
	}

	// Use this for initialization
	void Start()
	{
		// Hook up IAPs
		InitIAPs();

		GameManager.Instance.sigOnTakedownBegin += OnVehicleTakedownBegin;
	}

	// Connect to IAP system
	void InitIAPs()
	{
		InAppPurchaseManager iapManager = InAppPurchaseManager.Instance;

		for(int i = 0; i < _vehicleInfos.Count; ++i)
		{
			VehicleInfo info = _vehicleInfos[i];

			// Default vehicles cost nothing
			if(info.Cost == 0)
			{
				continue;
			}

			InAppProduct product = iapManager.FindProduct(info.Id);
			if(product != null)
			{
				// Subscribes and then applies the current ownership at once, so a product already
				// owned at startup marks its vehicle purchased without waiting for a change.
				product.sigOwnedChanged += OnIAPOwnedChanged;
				// Update state
				OnIAPOwnedChanged(product, product.IsOwned);
			}
		}
	}

	void OnIAPOwnedChanged(InAppProduct product, bool isOwned)
	{
		// We only care when we _get_ the upgrade
		if(isOwned)
		{
			// Losing ownership is ignored, so a purchased vehicle is never reverted here; an id
			// with no VehicleInfo only logs.
			VehicleInfo info = GetVehicleInfo(product.Id);
			if(info != null)
			{
				info.IsPurchased = true;
			}
		}
	}

	// Convenience script for debugging
	public void SetAllVehiclesPurchased(bool purchased)
	{
		for(int i = 0; i < _vehicleInfos.Count; ++i)
		{
			// Passing false leaves free vehicles purchased, since IsPurchased will not clear them.
			_vehicleInfos[i].IsPurchased = purchased;
		}
	}

	public void SetAllVehiclesMaximised(bool maximised)
	{
		for(int i = 0; i < _vehicleInfos.Count; ++i)
		{
			_vehicleInfos[i].IsMaximised = maximised;
		}
	}
		
	void FixedUpdate()
	{
		// Respawn vehicles queued last frame
		while(_respawnNextFrame.Count > 0)
		{
			// Drained before anything else in the step, so vehicles queued during the previous
			// step reach GameManager.OnVehicleOutOfBounds once each.
			VehiclePhysics respawnPhysics = _respawnNextFrame[0];
			GameManager.Instance.OnVehicleOutOfBounds(respawnPhysics, true);
			_respawnNextFrame.RemoveAt(0);
		}

		UpdatePurgatory();

		// Update physics activity
		float focusDistance = 0f;
		if(focusProxy != null)
		{
			focusDistance = focusProxy.Distance;
		}

		// Walks backwards because DespawnVehicle removes the current proxy from _activeProxies.
		for(int i = _activeProxies.Count - 1; i >= 0; --i)
		{
			VehicleProxy proxy = _activeProxies[i];
			if(proxy == focusProxy)
			{
				if(proxy.Mode != VehicleProxy.ProxyMode.Physics)
				{
					SpawnVehiclePhysics(proxy);
				}
			}
			else if((proxy.Distance < (focusDistance + proxy.maxDistanceForPhysics)) && ((proxy.Distance > (focusDistance + proxy.minDistanceForPhysics))))
			{
				// The band is focusDistance + min < Distance < focusDistance + max, using each
				// proxy's own limits. With the focus at 100, min 10 and max 60, a proxy at 130
				// gets physics and one at 105 or 170 loses it. A Distance exactly on a bound
				// matches neither branch and keeps its mode.
				if(proxy.Mode != VehicleProxy.ProxyMode.Physics)
				{
					SpawnVehiclePhysics(proxy);
				}
			}
			else if((proxy.Distance < (focusDistance + proxy.minDistanceForPhysics)) || ((proxy.Distance > (focusDistance + proxy.maxDistanceForPhysics))))
			{
				// AutoDespawn is checked only for a proxy not already in ProxyOnly mode, so a
				// ProxyOnly proxy outside the band stays in _activeProxies.
				if(proxy.Mode != VehicleProxy.ProxyMode.ProxyOnly)
				{
					DespawnVehiclePhysics(proxy);
					if(proxy.AutoDespawn)
					{
						DespawnVehicle(proxy);
					}
				}
			}
		}
	}

	public VehicleProxy SpawnVehicle(string name)
	{
		if(!_setupLookup.ContainsKey(name))
		{
			Debug.LogError("VehicleManager.SpawnVehicle - No vehicle with name=" + name);
			return null;
		}

		VehicleProxySetup setup = _setupLookup[name];

		GameObject proxyObj = SimplePool.Spawn(setup.proxyPrefab.gameObject, Vector3.zero, Quaternion.identity);
		// The pooled object is parented under worldRoot and its local transform is reset to
		// identity, whatever it was spawned with.
		proxyObj.transform.SetParent(worldRoot);
		proxyObj.transform.localPosition = Vector3.zero;
		proxyObj.transform.localRotation = Quaternion.identity;
		proxyObj.transform.localScale = Vector3.one;

		VehicleProxy proxy = proxyObj.GetComponent<VehicleProxy>();
		proxy.proxyName = name;
		proxy.Reinit();

		_activeProxies.Add(proxy);
		return proxy;
	}

	public void DespawnVehicle(VehicleProxy proxy)
	{
		// An object that SimplePool.IsPoolMember reports as not a pool member is refused with an
		// error, so the teardown below does not run for it.
		if(!SimplePool.IsPoolMember(proxy.gameObject))
		{
			Debug.LogError("Attempt to double despawn vehicle!");
			return;
		}

		proxy.OnDespawned();

		if(proxy.VehiclePhysics != null)
		{
			DespawnVehiclePhysics(proxy);
		}

		_activeProxies.Remove(proxy);
		SimplePool.Despawn(proxy.gameObject);
	}

	Dictionary<VehiclePhysics, VehicleProxy> _physicsToProxyLookup = new Dictionary<VehiclePhysics, VehicleProxy>();
	public VehicleProxy GetVehicleProxy(VehiclePhysics vehiclePhysics)
	{
		VehicleProxy proxy = null;
		if(_physicsToProxyLookup.ContainsKey(vehiclePhysics))
		{
			proxy = _physicsToProxyLookup[vehiclePhysics];
		}
		else
		{
			// A physics object not yet in the cache falls back to a VehicleProxy found on it or
			// its children; only a found proxy is cached, so a miss is searched again on the next
			// call.
			proxy = vehiclePhysics.GetComponentInChildren<VehicleProxy>();
			if(proxy != null)
			{
				_physicsToProxyLookup[vehiclePhysics] = proxy;
			}
		}

		return proxy;
	}

	public VehiclePhysics SpawnVehiclePhysics(VehicleProxy proxy)
	{
		// Find setup
		VehicleProxySetup setup = _setupLookup[proxy.proxyName];
		if(setup == null)
		{
			Debug.LogError("VehicleManager.SpawnVehiclePhysics - No vehicle physics prefab for " + proxy.proxyName);
			return null;
		}

		// Spawn physics prefab
		GameObject physicsObj = SimplePool.Spawn(setup.physicsPrefab.gameObject, Vector3.zero, Quaternion.identity);
		VehiclePhysics physics = physicsObj.GetComponent<VehiclePhysics>();

		// Update proxy
		proxy.SetVehiclePhysics(physics);

		_activePhysics.Add(physics);
		_physicsToProxyLookup[physics] = proxy;

		// done
		return physics;
	}

	public void DespawnVehiclePhysics(VehicleProxy proxy)
	{
		// Get physics ref
		VehiclePhysics physics = proxy.VehiclePhysics;

		// Remove ref from proxy
		proxy.SetVehiclePhysics(null);
		_activePhysics.Remove(physics);

		if(_physicsToProxyLookup.ContainsKey(physics))
		{
			_physicsToProxyLookup.Remove(physics);
		}

		// The physics object is not returned to the pool here; it waits in purgatory for two fixed
		// steps first.
		MoveToPurgatory(physics);
	}

	void MoveToPurgatory(VehiclePhysics physics)
	{
		// Move away from world
		physics.Rigidbody.MovePosition(new Vector3(0f, 0f, -1000f));

		// Go to purgatory until safe to destroy
		// (Note: Unity3D bug does not keep MovePosition for > 2 frames if destroyed
		if(_purgatory.Contains(physics) == false)
		{
			_purgatory.Add(physics);
			_purgatoryTime[physics] = 0;
		}
	}

	void UpdatePurgatory()
	{
		for(int i = _purgatory.Count - 1; i >= 0; --i)
		{
			VehiclePhysics physics = _purgatory[i];
			// An object parked during step N reaches 1 on the next UpdatePurgatory and returns to
			// the pool when it reaches 2; reverse iteration keeps removal safe.
			++_purgatoryTime[physics];

			if(_purgatoryTime[physics] == 2)
			{
				SimplePool.Despawn(physics.gameObject);
				_purgatory.Remove(physics);
				_purgatoryTime.Remove(physics);
			}
		}
	}

	Dictionary<string, string> GetDatabaseElement(string id)
	{
		// Returns the first row whose Id cell equals id; a miss logs and returns null, so the
		// getters below need the id to exist in the raw rows.
		foreach(Dictionary<string, string> element in _vehicleDatabase)
		{
			if(element["Id"] == id)
			{
				return element;
			}
		}

		Debug.LogError("No vehicle database entry for " + id);
		return null;
	}

	public int GetVehicleCost(string id)
	{
		Dictionary<string, string> element = GetDatabaseElement(id);
		return int.Parse(element["Cost"]);
	}

	public string GetVehicleTitleId(string id)
	{
		// The id itself is the title key, while the description key adds "_DESC", e.g.
		// "Car1_DESC".
		return id;
	}

	public string GetVehicleDescId(string id)
	{
		return id + "_DESC";
	}

	public float GetVehicleMaxBump(string id)
	{
		Dictionary<string, string> element = GetDatabaseElement(id);
		// Uses the same tenths scaling as the stats, so a cell of "25" gives 2.5, while
		// VehicleInfo.MaxBump keeps the integer as read.
		return (float.Parse(element["MaxBump"]) / 10f);
	}

	public int GetVehicleMaxCost(string id)
	{
		Dictionary<string, string> element = GetDatabaseElement(id);
		return int.Parse(element["MaxCost"]);
	}

	public float GetVehicleStat(string id, VehicleStatType statType)
	{
		string statString = null;
		// Each enum value picks the column with the same name, and that cell is scaled from
		// tenths, e.g. "62" gives 6.2.
		switch(statType)
		{
			case VehicleStatType.Speed: { statString = "Speed"; } break;
			case VehicleStatType.Acceleration: { statString = "Acceleration"; } break;
			case VehicleStatType.Handling: { statString = "Handling"; } break;
			case VehicleStatType.Strength: { statString = "Strength"; } break;
		}

		Dictionary<string, string> element = GetDatabaseElement(id);
		string value = element[statString];
		return (float.Parse(value) / 10f);
	}

	public void ResetAll()
	{
		for(int i = 0; i < _vehicleInfos.Count; ++i)
		{
			VehicleInfo info = _vehicleInfos[i];
			// Re-locks only vehicles that need takedowns, setting the raw flag so sigUnlocked
			// fires where it flips. Free vehicles stay purchased, and missile and boost levels are
			// left unchanged.
			info.IsLocked = info.TakedownsToUnlock > 0;
			info.IsPurchased = false;
			info.IsMaximised = false;
			info.Takedowns = 0;
		}
	}

	// vehicle purchased
	void OnVehiclePurchased(VehicleInfo vehicleInfo)
	{
		// Relays the signal and recounts owned vehicles on every change, but the stat and
		// achievement check run only when the vehicle became purchased, so each un-purchase
		// followed by a re-purchase adds to STAT_CARS_PURCHASED again.
		if(sigVehiclePurchased != null)
		{
			sigVehiclePurchased(vehicleInfo);
		}

		UpdateVehicleTransients();

		if(vehicleInfo.IsPurchased == false)
		{
			return;
		}

		StatsManager.UpdateStat("STAT_CARS_PURCHASED", 1f);

		// Check if all cars purchased
		bool allPurchased = true;
		for(int i = 0; i < _vehicleInfos.Count; ++i)
		{
			if(_vehicleInfos[i].IsPurchased == false)
			{
				allPurchased = false;
				break;
			}
		}

		if(allPurchased)
		{
			SocialManager.Instance.SetAchievementEarned("ACH_BUY_ALL_CARS");
		}
	}

	void OnVehicleUnlocked(VehicleInfo vehicleInfo)
	{
		if(sigVehicleUnlocked != null)
		{
			sigVehicleUnlocked(vehicleInfo);
		}
	}

	void OnVehicleMaximised(VehicleInfo vehicleInfo)
	{
		// Same flow as OnVehiclePurchased, applied to maximising with its own stat and
		// achievement.
		if(sigVehicleMaximised != null)
		{
			sigVehicleMaximised(vehicleInfo);
		}

		UpdateVehicleTransients();

		if(vehicleInfo.IsMaximised == false)
		{
			return;
		}

		StatsManager.UpdateStat("STAT_CARS_MAXIMISED", 1f);

		// Check if all cars maximised
		bool allMaximised = true;
		for(int i = 0; i < _vehicleInfos.Count; ++i)
		{
			if(_vehicleInfos[i].IsMaximised == false)
			{
				allMaximised = false;
				break;
			}
		}

		if(allMaximised)
		{
			SocialManager.Instance.SetAchievementEarned("ACH_MAXIMISE_ALL_CARS");
		}
	}

	void OnVehicleTakedownBegin(VehiclePhysics vehiclePhysics)
	{
		string vehicleId = vehiclePhysics.SetupInstance.Setup.id;

		VehicleInfo info = GetVehicleInfo(vehicleId);

		int takedownsThisRace = info.TakedownsThisRace;
		// Only a vehicle's first takedown in a race counts toward its lifetime Takedowns, e.g. 3
		// becomes 4. Later takedowns in that race set the flag false and raise only the per-race
		// count, which VehicleInfo resets at race start.
		Transient.SetBool("TAKEDOWN_VALID", takedownsThisRace == 0);

		// Takedown valid - this race takedowns = 0
		if(takedownsThisRace == 0)
		{
			info.Takedowns++;
		}

		info.TakedownsThisRace++;

		if(sigVehicleTakedown != null)
		{
			sigVehicleTakedown(info.Id, info.Takedowns);
		}
	}

	public void OnBoostLevelChanged(VehicleInfo vehicleInfo)
	{
		// Publishes the level under the id plus a suffix, e.g. "Car1_BOOST_LEVEL", before
		// relaying.
		Transient.SetInt(vehicleInfo.Id + "_BOOST_LEVEL", vehicleInfo.BoostLevel);

		if(sigBoostLevelChanged != null)
		{
			sigBoostLevelChanged(vehicleInfo);
		}
	}

	public void OnMissileLevelChanged(VehicleInfo vehicleInfo)
	{
		Transient.SetInt(vehicleInfo.Id + "_MISSILE_LEVEL", vehicleInfo.MissileLevel);

		if(sigMissileLevelChanged != null)
		{
			sigMissileLevelChanged(vehicleInfo);
		}
	}
		
	[SerializeField] List<VehicleSetup> _vehicleSetups = new List<VehicleSetup>();
	public List<VehicleSetup> VehicleSetups
	{
		get { return _vehicleSetups; }
	}

	public VehicleSetup GetVehicleSetup(string id)
	{
		for(int i = 0; i < _vehicleSetups.Count; ++i)
		{
			if(_vehicleSetups[i].id == id)
			{
				return _vehicleSetups[i];
			}
		}

		Debug.LogError("VehicleManager : Unable to find VehicleSetup for " + id);
		return null;
	}

	void UpdateVehicleTransients()
	{
		// The owned count includes free vehicles, which are always purchased; for example, 6
		// vehicles with 2 free and 1 bought publish 6 and 3.
		Transient.SetInt("VEHICLES_COUNT", _vehicleInfos.Count);

		int numOwned = 0;
		for(int i = 0; i < _vehicleInfos.Count; ++i)
		{
			if(_vehicleInfos[i].IsPurchased)
			{
				numOwned++;
			}
		}

		Transient.SetInt("VEHICLES_OWNED_COUNT", numOwned);
	}

	// Signals
	public static Action<VehicleInfo> sigVehiclePurchased;
	public static Action<VehicleInfo> sigVehicleUnlocked;
	public static Action<VehicleInfo> sigVehicleMaximised;
	public static Action<string, int> sigVehicleTakedown;
	public static Action<VehicleInfo> sigBoostLevelChanged;
	public static Action<VehicleInfo> sigMissileLevelChanged;

	public VehicleInfo GetPlayerDefaultVehicle()
	{
		for(int i = 0; i < _vehicleInfos.Count; ++i)
		{
			if(_vehicleInfos[i].IsPlayerDefault)
			{
				return _vehicleInfos[i];
			}
		}

		Debug.LogError("No default player vehicle!");
		return null;
	}

	List<VehiclePhysics> _respawnNextFrame = new List<VehiclePhysics>();

	public void RespawnNextFrame(VehiclePhysics vehiclePhysics)
	{
		if(!_respawnNextFrame.Contains(vehiclePhysics))
		{
			_respawnNextFrame.Add(vehiclePhysics);
		}
	}

	public void FindVehiclesNearPosition(Vector3 position, float radius, List<VehiclePhysics> nearVehicles)
	{
		var vehicles = ActivePhysics;

		for(int i = 0; i < vehicles.Count; ++i)
		{
			var v = vehicles[i];
			// Distance is measured to the nearest point of the body's bounds rather than its
			// centre, so a position inside the bounds gives 0.
			var body = v.Rigidbody;

			// Find the closest point of their body to the player
			var closestPoint = body.ClosestPointOnBounds(position);

			// Find distance from this point to player
			var playerPos = position;
			var offsetToPlayer = closestPoint - playerPos;
			var distanceFromPlayer = offsetToPlayer.magnitude;

			// Add to near vehicles if within radius
			if(distanceFromPlayer < radius )
			{
				// Appends without clearing nearVehicles, and the test is strict, so a distance
				// exactly equal to radius is left out.
				nearVehicles.Add(v);
			}
		}
	}
}
