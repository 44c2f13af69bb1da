/*
 * Watches a vehicle in FixedUpdate and reports it to GameManager.OnVehicleOutOfBounds when it is
 * stuck, driving the wrong way, or off the road and below track level. Each check is skipped while
 * the vehicle is damaged. References are looked up again each step until VehiclePhysics and its
 * VehicleProxy are found.
 */
using UnityEngine;

public class OutOfBoundsMonitor : MonoBehaviour 
{
	[SerializeField]
	private float _stuckTheshold = 0.1f;

	[SerializeField]
	private float _stuckDuration = 1.0f;

	[SerializeField]
	private float _wrongWayTheshold = 0.1f;

	[SerializeField]
	private float _wrongWayDuration = 0.5f;

	private VehiclePhysics _vehiclePhysics;
	private VehicleProxy _vehicleProxy;

	private float _stuckTimer;
	private float _wrongWayTimer;
	private float _prevTrackDistance;

	private void Start() 
	{
		InitProperties();
	}

	private void InitProperties()
	{
		if(_vehiclePhysics == null)
		{
			_vehiclePhysics = GetComponentInParent<VehiclePhysics>();
		}

		if(_vehiclePhysics != null && _vehicleProxy == null)
		{
			_vehicleProxy = VehicleManager.Instance.GetVehicleProxy(_vehiclePhysics);
		}
	}

	private void FixedUpdate()
	{
		float dt = Time.deltaTime;

		InitProperties();

		UpdateStuckCheck(dt);
		UpdateWrongWayCheck(dt);
		UpdateOutOfBoundsCheck(dt);
	}

	private void UpdateStuckCheck(float timeDelta)
	{
		if(_vehiclePhysics != null && _vehiclePhysics.IsDamaged == false)
		{
			// Are we moving?
			if(_vehiclePhysics.Rigidbody.velocity.magnitude < _stuckTheshold)
			{
				// Builds while speed stays under the threshold and resets on any faster step. It
				// reports once the slow time passes _stuckDuration, then starts over.
				_stuckTimer += timeDelta;
			}
			else
			{
				_stuckTimer = 0.0f;
			}

			if(_stuckTimer > _stuckDuration)
			{
				GameManager.Instance.OnVehicleOutOfBounds( _vehiclePhysics, false);
				_stuckTimer = 0.0f;
			}
		}
	}

	private void UpdateWrongWayCheck(float timeDelta)
	{
		if(_vehicleProxy != null && _vehiclePhysics != null && _vehiclePhysics.IsDamaged == false)
		{
			// Calculate whether we are moving the wrong way along the track
			float trackMovement = _vehicleProxy.Distance - _prevTrackDistance;
			// The threshold applies per physics step, not per second. At 0.02 s steps, 0.1 means
			// moving backwards faster than 5 units per second along the track.
			if(trackMovement < -_wrongWayTheshold)
			{
				_wrongWayTimer += timeDelta;
			}
			else
			{
				_wrongWayTimer = 0.0f;
			}

			// Stored every step, so the next step measures only that step's movement.
			_prevTrackDistance = _vehicleProxy.Distance;

			if(_wrongWayTimer > _wrongWayDuration)
			{
				GameManager.Instance.OnVehicleOutOfBounds(_vehiclePhysics, false);
				_wrongWayTimer = 0.0f;
			}
		}

	}

	private void UpdateOutOfBoundsCheck(float timeDelta)
	{
		if(_vehicleProxy != null && _vehiclePhysics != null && _vehiclePhysics.IsDamaged == false)
		{
			SectionInstance sectionInstance = Track.Instance.GetSectionInstanceForDistance(_vehicleProxy.TrackPosition.distance);
			if(sectionInstance != null)
			{
				// Half the section's widest road, because the offset is measured from the road's
				// centre line to either side.
				float maxWidth = sectionInstance.Section.paths.maxRoadWidth * 0.5f;
				if(Mathf.Abs(_vehicleProxy.TrackPosition.offset) > maxWidth)
				{
					// Only trigger when we are lower than the ground so we don't occasionally kill the player from bumps
					if(_vehiclePhysics.transform.position.y < Track.Instance.transform.position.y)
					{
						GameManager.Instance.OnVehicleOutOfBounds(_vehiclePhysics, false);
					}
				}
			}
		}

	}
}
