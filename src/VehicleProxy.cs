using System;
using UnityEngine;

/// <summary>
/// A vehicle in track space. Without physics it moves itself along its lane (or, on lane 0, at its
/// offset from the centre line); near the focus vehicle VehicleManager gives it a physics car, which
/// it then rides as a child and follows in track space.
/// </summary>
public class VehicleProxy : MonoBehaviour
{
	public enum ProxyMode
	{
		ProxyOnly,
		Physics
	}

	public enum DestroyedAction
	{
		None,
		ResetOnTrack
	}

	static int s_nextUID = 1;

	public string proxyName;
	// Physics is given while the focus vehicle's distance plus min < Distance < its distance plus max.
	public float minDistanceForPhysics = -50f;
	public float maxDistanceForPhysics = 150f;

	[SerializeField]
	VehicleSetup _vehicleSetup;
	[SerializeField]
	int _lane;
	// Lateral offset from the centre line when driving on lane 0; positive is the forward side.
	[SerializeField]
	float _offset;
	// Fraction of its top speed a proxy drives at while it has no physics.
	[SerializeField]
	float _proxySpeedFraction = 0.75f;
	[SerializeField]
	bool _autoDespawn = true;
	[SerializeField]
	DestroyedAction _destroyedResponse = DestroyedAction.ResetOnTrack;

	float _distance;
	TrackPosition _trackPosition;
	VehicleStatsInstance _statsInstance = new VehicleStatsInstance();
	VehiclePhysics _vehiclePhysics;
	ProxyMode _mode = ProxyMode.ProxyOnly;
	VehicleType _vehicleType;
	int _uid;

	public Action<VehicleProxy> sigOnDespawned;
	public Action<VehicleProxy, VehiclePhysics> sigVehiclePhysicsChanged;
	public Action<VehicleProxy, VehicleSetup> sigVehicleSetupChanged;

	public float Distance
	{
		get { return _distance; }
		set
		{
			_distance = value;
			_trackPosition.distance = value;
		}
	}

	public int Lane
	{
		get { return _lane; }
		set { _lane = value; }
	}

	public float Offset
	{
		get { return _offset; }
	}

	public float Speed
	{
		get
		{
			if (_vehiclePhysics != null)
			{
				return _vehiclePhysics.Rigidbody != null ? _vehiclePhysics.Rigidbody.velocity.magnitude : 0f;
			}
			return _statsInstance.VehicleStats != null ? _statsInstance.TopSpeed * _proxySpeedFraction : 0f;
		}
	}

	public TrackPosition TrackPosition
	{
		get { return _trackPosition; }
	}

	public VehicleStatsInstance StatsInstance
	{
		get { return _statsInstance; }
	}

	public VehicleSetup VehicleSetup
	{
		get { return _vehicleSetup; }
		set
		{
			_vehicleSetup = value;
			_statsInstance.VehicleStats = value != null ? value.vehicleStats : null;
			PushToPhysics();

			if (sigVehicleSetupChanged != null)
			{
				sigVehicleSetupChanged(this, value);
			}
		}
	}

	public VehiclePhysics VehiclePhysics
	{
		get { return _vehiclePhysics; }
	}

	public VehicleType VehicleType
	{
		get { return _vehicleType; }
	}

	public int UID
	{
		get { return _uid; }
	}

	public bool IsOncoming
	{
		get { return _lane < 0; }
	}

	/// <summary>
	/// On a lane, whether that lane is oncoming; driving freely, whether the vehicle is on the
	/// oncoming side of the centre line (against the track's right-pointing normal).
	/// </summary>
	public bool InOncomingLane
	{
		get
		{
			if (_lane != 0 || Track.Instance == null)
			{
				return _lane < 0;
			}

			Vector3 fromCentre = transform.position - _trackPosition.position;
			return Vector3.Dot(fromCentre, Track.Instance.TrackToWorldNormal(_trackPosition)) < 0f;
		}
	}

	public bool AutoDespawn
	{
		get { return _autoDespawn; }
	}

	public ProxyMode Mode
	{
		get { return _mode; }
	}

	public DestroyedAction DestroyedResponse
	{
		get { return _destroyedResponse; }
		set { _destroyedResponse = value; }
	}

	/// <summary>
	/// A fresh life for a spawned (possibly pooled) proxy: new UID, zero stats XP on the current
	/// setup, type from the spawn name.
	/// </summary>
	public void Reinit()
	{
		_uid = s_nextUID++;
		_statsInstance = new VehicleStatsInstance();
		_statsInstance.VehicleStats = _vehicleSetup != null ? _vehicleSetup.vehicleStats : null;
		_trackPosition = new TrackPosition();
		_trackPosition.offset = _offset;
		_distance = 0f;

		switch (proxyName)
		{
			case "Player": _vehicleType = VehicleType.Player; break;
			case "NPC": _vehicleType = VehicleType.NPC; break;
			default: _vehicleType = VehicleType.Racer; break;
		}
	}

	public void OnDespawned()
	{
		if (sigOnDespawned != null)
		{
			sigOnDespawned(this);
		}

		// Pooled proxies come back for another vehicle, so the old listeners are dropped.
		sigOnDespawned = null;
	}

	/// <summary>
	/// Binds a physics car (placed on the track where the proxy is, with a fresh life, this proxy's
	/// setup and stats, and its speed) or, with null, releases it and goes back to moving in
	/// track space under the world root.
	/// </summary>
	public void SetVehiclePhysics(VehiclePhysics physics)
	{
		if (physics == _vehiclePhysics)
		{
			return;
		}

		VehiclePhysics oldPhysics = _vehiclePhysics;
		if (oldPhysics != null)
		{
			oldPhysics.sigOnVehicleDamaged -= OnPhysicsDamaged;
			oldPhysics.sigOnVehicleDestroyed -= OnPhysicsDestroyed;
		}

		if (physics != null)
		{
			if (oldPhysics == null)
			{
				PlaceOnTrack();
			}
			float speed = Speed;
			Vector3 position = transform.position;
			Vector3 forward = transform.forward;

			_vehiclePhysics = physics;
			_mode = ProxyMode.Physics;

			physics.SetPosition(position);
			physics.SetForward(forward);
			PushToPhysics();
			physics.Reinit(true);
			// Reinit subscribes the car to its setup changes; the setup is applied in full so a
			// fresh car gets its wheels and colliders placed even when it already names this setup.
			if (_vehicleSetup != null)
			{
				physics.SetupInstance.Setup = _vehicleSetup;
			}
			PushToPhysics();
			physics.Rigidbody.velocity = forward * speed;

			// In the world root, so the floating origin shifts the car with the track.
			physics.transform.SetParent(VehicleManager.Instance.worldRoot, true);
			transform.SetParent(physics.transform, false);
			transform.localPosition = Vector3.zero;
			transform.localRotation = Quaternion.identity;

			physics.sigOnVehicleDamaged += OnPhysicsDamaged;
			physics.sigOnVehicleDestroyed += OnPhysicsDestroyed;
		}
		else
		{
			_vehiclePhysics = null;
			_mode = ProxyMode.ProxyOnly;
			transform.SetParent(VehicleManager.Instance.worldRoot, true);
		}

		if (sigVehiclePhysicsChanged != null)
		{
			sigVehiclePhysicsChanged(this, physics);
		}
	}

	void Update()
	{
		Track track = Track.Instance;
		if (track == null)
		{
			return;
		}

		if (_mode == ProxyMode.Physics)
		{
			track.WorldToTrackPosition(ref _trackPosition, transform.position);
			_distance = _trackPosition.distance;
			PushToPhysics();
		}
		else
		{
			// Oncoming lanes run back along the track.
			float speed = _lane < 0 ? -Speed : Speed;
			_distance += speed * Time.deltaTime;
			PlaceOnTrack();
		}
	}

	// Puts the proxy on its lane (or its offset on lane 0) at its distance, when the track has it
	// with its lanes built.
	void PlaceOnTrack()
	{
		Track track = Track.Instance;
		SectionInstance instance = track != null ? track.GetSectionInstanceForDistance(_distance) : null;
		if (instance == null || instance.Section.paths == null)
		{
			return;
		}

		_trackPosition.distance = _distance;
		_trackPosition.trackDistance = _distance - track.ArchivedTrackDistance;
		Vector3 centre = track.GetWorldPositionForDistance(_distance);
		_trackPosition.position = new Vector3(centre.x, 0f, centre.z);

		Vector3 position;
		Vector3 forward;
		if (_lane != 0)
		{
			_trackPosition.offset = track.GetLaneOffset(_distance, _lane);
			position = track.GetLanePosition(_distance, _lane);
			forward = track.GetLaneForward(_distance, _lane);
		}
		else
		{
			position = track.TrackToWorldPosition(_trackPosition);
			forward = track.TrackToWorldForward(_trackPosition);
		}

		transform.position = position;
		if (forward != Vector3.zero)
		{
			transform.rotation = Quaternion.LookRotation(forward);
		}
	}

	// The physics car drives with this proxy's stats once they have vehicle stats, and with its
	// setup once it listens for setup changes.
	void PushToPhysics()
	{
		if (_vehiclePhysics == null)
		{
			return;
		}

		_vehiclePhysics.StatsInstance = _statsInstance.VehicleStats != null ? _statsInstance : null;

		VehicleSetupInstance setupInstance = _vehiclePhysics.GetComponent<VehicleSetupInstance>();
		if (_vehicleSetup != null && setupInstance != null && setupInstance.Setup != _vehicleSetup && setupInstance.sigSetupChanged != null)
		{
			setupInstance.Setup = _vehicleSetup;
		}
	}

	void OnPhysicsDamaged(VehiclePhysics physics)
	{
		GameManager.Instance.OnVehicleDamaged(physics);
	}

	void OnPhysicsDestroyed(VehiclePhysics physics)
	{
		GameManager.Instance.OnVehicleDestroyed(physics);

		if (_destroyedResponse == DestroyedAction.ResetOnTrack)
		{
			VehicleManager.Instance.RespawnNextFrame(physics);
		}
	}
}
