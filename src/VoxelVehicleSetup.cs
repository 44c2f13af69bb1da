/*
 * A VehicleSetup asset type that can be created from the Create menu; its Start and Update are
 * empty.
 */
using UnityEngine;

[CreateAssetMenu]
public class VoxelVehicleSetup : VehicleSetup
{
    void Start()
	{

	}
    
    void Update()
	{
	
	}
}
