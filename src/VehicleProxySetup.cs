using UnityEngine;

// A kind of vehicle VehicleManager can spawn by name ("Player", "BotRacer", "EndlessRacer", "NPC"):
// the track-space proxy and the physics car it is given near the focus vehicle.
public class VehicleProxySetup : ScriptableObject
{
	public VehicleProxy proxyPrefab;
	public VehiclePhysics physicsPrefab;
}
