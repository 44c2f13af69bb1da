/*
 * Steers a vehicle each physics step toward a point targetOffset ahead on the track. The point
 * sits in the vehicle's lane when the proxy has one, and at the proxy's own offset otherwise.
 * Steering is smoothed across steps and clamped to -1..1 only when written to the vehicle.
 */
using UnityEngine;

[RequireComponent(typeof(VehiclePhysics))]
public class SimpleSteering : MonoBehaviour
{
	public bool IsOncoming
	{
		get
		{
			// Negative lanes count as oncoming.
			return _vehicleProxy.Lane < 0;
		}
	}

	public Track track;

	///////////////////////////////////////////////////////////////////////////
	// steering private stuff
	///////////////////////////////////////////////////////////////////////////

	[SerializeField]
	[HideInInspector]
	private VehiclePhysics _vehicle;
	private VehicleProxy _vehicleProxy;

	public float steering = 0F;

	public float soberness = 10F;
	public float sensitivity = 0.1F;
	public float targetOffset = 10F;
	public float correctionPow = 2F;

	private Vector3 _targetPosition = Vector3.zero;
	private Vector3 _targetForward = Vector3.zero;
	private Vector3 _targetNormal = Vector3.zero;

	///////////////////////////////////////////////////////////////////////////
	// API
	///////////////////////////////////////////////////////////////////////////

	private void Start()
	{
		_vehicle = GetComponent<VehiclePhysics>();

		if (track == null)
		{
			track = Track.Instance;
		}
	}

	private void FixedUpdate()
	{
		if(track == null)
		{
			Debug.LogError("No track for SimpleSteering");
			return;
		}

		_vehicleProxy = _vehicle.GetComponentInChildren<VehicleProxy>();
		if (_vehicleProxy == null)
		{
			return;
		}

		// Needs more than two path points; otherwise steering drops straight to zero.
		if (track.TrackPath.Count > 2)
		{
			TrackPosition trackPosition = _vehicleProxy.TrackPosition;

			if (_vehicleProxy.Lane != 0)
			{
				_targetPosition = track.GetLanePosition(trackPosition.distance, _vehicleProxy.Lane, targetOffset);
			}
			else
			{
				trackPosition.offset = _vehicleProxy.Offset;
				_targetPosition = track.TrackToWorldPosition(trackPosition, targetOffset);
			}

			_targetForward = _targetPosition - transform.position;
			_targetForward.Normalize();

			// Right-hand normal in the horizontal plane; y keeps its initial zero.
			_targetNormal.x = _targetForward.z;
			_targetNormal.z = -_targetForward.x;

			float forwardAngle = Vector3.Angle(transform.forward, _targetForward);
			float normalAngle = Vector3.Angle(transform.forward, _targetNormal);

			float newSteering = forwardAngle;
			newSteering = Mathf.Pow(newSteering, correctionPow);

			float steeringStat = _vehicle.StatsInstance.Steering;
			float steeringSensitivity = sensitivity / steeringStat;
			// Positive when the vehicle faces left of the target direction; a larger Steering stat
			// gives a smaller response.
			newSteering = newSteering * steeringSensitivity * (normalAngle > 90F ? 1 : -1);

			// Steering carries over between steps: with a 0.02 s step and soberness 10, it moves
			// 20% of the way to newSteering each step.
			steering = Mathf.Lerp(steering, newSteering, Time.deltaTime * soberness);
		}
		else
		{
			steering = 0F;
		}

		_vehicle.inputAnalogueSteering = Mathf.Clamp(steering, -1F, 1F);
	}

	//////////////////////////////////////////////////////////////////////////////////////////
	// API
	//////////////////////////////////////////////////////////////////////////////////////////

	public void SetActive(bool isActive)
	{
		if (enabled != isActive)
		{
			enabled = isActive;
			// FixedUpdate stops while the component is disabled, so the input is zeroed instead of
			// holding its last value.
			_vehicle.inputAnalogueSteering = 0F;
		}
	}
}
