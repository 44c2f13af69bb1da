/*
 * Assigns levels of detail to registered vehicle renderers from this camera's point of view. Each
 * Update resets every vehicle to LOD 2. Just before this camera renders, vehicles are sorted by
 * distance, and the nearest visible ones get LOD 0 up to _lod0Count, then LOD 1 up to _lod1Count,
 * while the rest stay at 2. The registration list is static and shared by all instances.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(Camera))]
public class VehicleLODManager : SingletonBehaviour<VehicleLODManager>
{
	private Camera _camera;
	
	[SerializeField]
	private int _lod0Count = 3;
	
	[SerializeField]
	private int _lod1Count = 3;
	
	private static List<VehicleRenderer> _vehicles = new List<VehicleRenderer>();
	
	// Use this for initialization
	void Start ()
	{
		if(_camera == null) 
		{
			_camera = GetComponent<Camera>();
		}
	}
	
	void Update()
	{
		for (int i = 0; i < _vehicles.Count; ++i) 
		{
			_vehicles[i].SetLOD(2);
		}
	}
	
	void OnPreRender()
	{
		if(_camera == null)
		{
			return;
		}
		
		// Squared distance gives the same order as distance without a square root.
		_vehicles.Sort((VehicleRenderer vr1, VehicleRenderer vr2) =>
		{
			float toCamDist1 = (vr1.transform.position - _camera.transform.position).sqrMagnitude;
			float toCamDist2 = (vr2.transform.position - _camera.transform.position).sqrMagnitude;
			return toCamDist1.CompareTo(toCamDist2);
		});
		
		int lod0Count = _lod0Count;
		int lod1Count = _lod1Count;
		
		for (int i = 0; i < _vehicles.Count; ++i) 
		{
			VehicleRenderer vehicleRenderer = _vehicles[i];
			
			int lodIndex = 2;
			// Invisible vehicles take no slot, so with both counts at 3 the six nearest visible
			// vehicles get LOD 0 or 1 even if hidden ones are nearer.
			if (vehicleRenderer.MeshRenderer != null && vehicleRenderer.MeshRenderer.isVisible) 
			{
				if(lod0Count > 0)
				{
					lodIndex = 0;
					--lod0Count;
				}
				else if(lod1Count > 0)
				{
					lodIndex = 1;
					--lod1Count;
				}
			}
			
			_vehicles[i].SetLOD(lodIndex);
		}
	}
	
	public static void AddVehicleRender(VehicleRenderer vehicleRenderer)
	{
		if(!_vehicles.Contains(vehicleRenderer))
		{
			_vehicles.Add(vehicleRenderer);
		}
	}
	
	public static void RemoveVehicleRender(VehicleRenderer vehicleRenderer)
	{
		if(_vehicles.Contains(vehicleRenderer))
		{
			_vehicles.Remove(vehicleRenderer);
		}
	}
}
