/*
 * Tracks NPC vehicles spawned through VehicleManager and gives each one a random setup from the
 * current world's NPC vehicle list. When the world changes, every tracked NPC is despawned and the
 * setup pool is replaced. Despawned vehicles drop out of the tracked list through their despawn
 * signal.
 */
using System.Collections.Generic;
using UnityEngine;

public class NPCManager : SingletonBehaviour<NPCManager>
{
    [SerializeField]
    private List<VehicleProxy> _activeNPCs = new List<VehicleProxy>();

    private List<VehicleSetup> _vehicleSetups = new List<VehicleSetup>();

    void Start ()
    {
        WorldManager.sigWorldChanged += OnWorldChanged;
		// Subscribes first, then applies the world that is already active, if any.
		if(WorldManager.Instance != null)
        {
            OnWorldChanged(WorldManager.Instance.ActiveWorld);
        }
	}

	void Update ()
    {
		
	}

    public VehicleProxy SpawnNPC()
    {
        // A disabled manager spawns nothing and returns null, so callers must handle null.
        if(!enabled)
        {
            return null;
        }

        var proxy = VehicleManager.Instance.SpawnVehicle("NPC");
        proxy.sigOnDespawned += OnVehicleDespawned;
        _activeNPCs.Add(proxy);

        if (_vehicleSetups.Count > 0)
        {
            // Random.Range with ints excludes the maximum, so 3 setups give an index of 0 to 2; an
            // empty pool leaves the spawned setup untouched.
            int ix = Random.Range(0, _vehicleSetups.Count);
            proxy.VehicleSetup = _vehicleSetups[ix];
        }

        return proxy;
    }

    void OnVehicleDespawned(VehicleProxy proxy)
    {
        _activeNPCs.Remove(proxy);
    }

    public void DespawnAllNPCs()
    {
        // If despawning raises sigOnDespawned, OnVehicleDespawned removes that entry mid-loop;
        // walking from the end keeps the remaining indices valid.
        for (int i = _activeNPCs.Count - 1; i >= 0; i--)
        {
            VehicleManager.Instance.DespawnVehicle(_activeNPCs[i]);
        }
    }

    void OnWorldChanged(World world)
    {
        DespawnAllNPCs();

        _vehicleSetups = world.NPCVehicles;
    }
}
