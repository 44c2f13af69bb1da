/*
 * Builds the cars and cameras of the scene: one VehicleSetup asset per id, a proxy and physics
 * prefab pair for each kind of vehicle, the player's car, and the camera rig. MakeVehicleAssets
 * has to run before the rest, since ProxySetups and MakePlayer read _vehicleSetups[0] and
 * MakeWorlds reads its first two entries. Car adds the parts every car shares, and each caller
 * then adds its racer parts on top.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	// Ordered by cost, as the vehicles CSV is.
	static readonly string[] VehicleIds = { "CAR_ROOKIE", "CAR_RACER", "CAR_BEAST" };

	/// <summary>
	/// Every id gets the same placeholder shape and differs only in names. The collision box runs
	/// from y 0.3 to 1.2 and is 1.8 wide and 4 long. The four wheels have radius 0.35 and sit at y
	/// 0.35, so each wheel's bottom is at y 0, and at x ±0.8 they stay within the box's ±0.9.
	/// </summary>
	static void MakeVehicleAssets()
	{
		_vehicleSetups = new List<VehicleSetup>();
		foreach (string id in VehicleIds)
		{
			_vehicleSetups.Add(So<VehicleSetup>(id, ("id", id), ("vehicleStats", So<VehicleStats>(id + " Stats")),
				("meshLODGroup", So<MeshLODGroup>(id + " LOD", ("_meshes", ListOf(new Mesh { name = id })))),
				("collisionBounds", new Bounds(new Vector3(0f, 0.75f, 0f), new Vector3(1.8f, 0.9f, 4f))),
				("brakeLightBounds", new Bounds(new Vector3(0f, 0.8f, -2f), new Vector3(1.6f, 0.2f, 0.1f))),
				("wheelPositions", new[] { new Vector3(-0.8f, 0.35f, 1.3f), new Vector3(0.8f, 0.35f, 1.3f), new Vector3(-0.8f, 0.35f, -1.3f), new Vector3(0.8f, 0.35f, -1.3f) }),
				("wheelRadius", 0.35f)));
		}
	}

	/// <summary>The physics parts every car has: body, collider, setup, physics and damage.</summary>
	static VehiclePhysics Car(GameObject go, VehicleSetup setup)
	{
		go.tag = "Vehicle";
		Add<Rigidbody>(go);
		BoxCollider box = Add<BoxCollider>(go);
		GameObject body = Part("Body", go.transform);
		MeshFilter meshFilter = Add<MeshFilter>(body);
		Add<MeshRenderer>(body);
		// The setup instance is handed the collider and the Body child's mesh filter; DressCar
		// later finds the body through this meshFilter field.
		Add<VehicleSetupInstance>(go, ("_setup", setup), ("boxCollider", box), ("meshFilter", meshFilter));
		VehiclePhysics physics = Add<VehiclePhysics>(go);
		Add<VehicleDamage>(go);
		return physics;
	}

	/// <summary>
	/// There are four kinds, all starting on the first setup, and each proxy and its physics object
	/// are separate objects under Vehicle Prefabs. Player, BotRacer and EndlessRacer get the
	/// BotRacer layer and the racer parts; NPC traffic gets neither.
	/// </summary>
	static List<VehicleProxySetup> ProxySetups()
	{
		Transform prefabs = Part("Vehicle Prefabs", _managers).transform;
		var setups = new List<VehicleProxySetup>();
		foreach (string name in new[] { "Player", "BotRacer", "EndlessRacer", "NPC" })
		{
			GameObject proxy = Go(name + " Proxy", prefabs);
			// Race bots stay in the race when left behind; RaceManager despawns them at the finish.
			Add<VehicleProxy>(proxy, ("proxyName", name), ("_vehicleSetup", _vehicleSetups[0]), ("_autoDespawn", name != "BotRacer"));
			GameObject physicsGo = Go(name + " Physics", prefabs);
			VehiclePhysics physics = Car(physicsGo, _vehicleSetups[0]);
			if (name != "NPC")
			{
				physicsGo.layer = LayerMask.NameToLayer("BotRacer");
				Add<AutoAccelerate>(physicsGo, ("_vehiclePhysics", physics));
				Add<RacerSteering>(physicsGo);
				Add<MissileLauncher>(physicsGo);
			}
			if (name != "Player")
			{
				// The zone round the car that the player's NearMissMonitor scores a pass through.
				GameObject nearMiss = Part("Near Miss Zone", physicsGo.transform);
				nearMiss.tag = "NearMissTrigger";
				BoxCollider zone = Add<BoxCollider>(nearMiss);
				zone.center = new Vector3(0f, 0.75f, 0f);
				// The zone has the same centre and height as the car's collision box. It is 1.5 m
				// wider on each side (4.8 against 1.8) and 1 m longer at each end (6 against 4).
				zone.size = new Vector3(4.8f, 0.9f, 6f);
				zone.isTrigger = true;
			}
			// The proxy component is read back with GetComponent because Add's result was not
			// kept.
			setups.Add(So<VehicleProxySetup>(name, ("proxyPrefab", proxy.GetComponent<VehicleProxy>()), ("physicsPrefab", physics)));
		}
		return setups;
	}

	static void MakePlayer()
	{
		GameObject go = Go("Player", _worldRoot);
		VehiclePhysics physics = Car(go, _vehicleSetups[0]);
		Add<MissileLauncher>(go, ("launchSFX", Sfx("MissileLaunch")), ("readySFX", Sfx("MissileReady")));
		Add<AutoAccelerate>(go, ("_vehiclePhysics", physics));
		Add<RacerSteering>(go);
		// The player boosts when they choose (W or a swipe up), from boost collected while driving.
		physics.autoBoost = false;
		// A takedown gives 1, which is twenty times the ambient 0.05, four times the oncoming 0.25
		// and twice the drift 0.5.
		Add<BoostCollector>(go, ("AmbientBoost", 0.05f), ("OncomingBoost", 0.25f), ("DriftBoost", 0.5f), ("TakedownBoost", 1f));
		Add<NearMissMonitor>(go);
		Add<PlayerCombos>(go);
		Add<OutOfBoundsMonitor>(go);

		GameObject hud = Part("Vehicle HUD", go.transform);
		Slider damage = Add<Slider>(Part("Damage", hud.transform));
		Add<VehicleHUD>(go, ("_boostSlider", Add<GradientSlider>(Part("Boost", hud.transform))),
			("_missileSlider", Add<GradientSlider>(Part("Missiles", hud.transform))), ("damageSlider", damage), ("racePositionLabel", Label("Position", hud.transform, "")));

		GameObject speech = Part("Speech", go.transform);
		AlertManager speechAlerts = Add<AlertManager>(speech, ("_queueAlerts", true));
		_player = Add<Player>(go, ("_speechAlertManager", speechAlerts), ("_speechAlertPrefab", AlertPrefab("Speech Alert", speech.transform)),
			("boostActivateSFX", Sfx("BoostActivate")));
	}

	static CameraSetupInstance CameraSetup(string name, Transform parent, Transform target)
	{
		GameObject go = Part(name, parent);
		return Add<CameraSetupInstance>(go, ("setup", So<CameraSetup>(name)), ("target", target), ("targetRigidbody", target != null ? target.GetComponent<Rigidbody>() : null));
	}

	static void MakeCameras()
	{
		GameObject rig = Go("Camera Rig", _worldRoot);
		GameObject cameraGo = Part("Main Camera", rig.transform);
		cameraGo.tag = "MainCamera";
		_mainCamera = Add<Camera>(cameraGo);
		Add<AudioListener>(cameraGo);
		Add<VehicleLODManager>(cameraGo);
		Add<CameraFollow>(rig, ("_camera", _mainCamera));
		// The rig is the main camera's parent, which MakeCameraEffects uses to place the takedown
		// camera; the rig and then the UI camera are appended to _wakeOrder.
		_wakeOrder.Add(rig);

		GameObject uiCameraGo = Go("UI Camera", _ui);
		_uiCamera = Add<Camera>(uiCameraGo);
		_wakeOrder.Add(uiCameraGo);
	}
}
