/*
 * Steers an AI vehicle by writing analogue steering input in LateUpdate. It projects a target
 * lookAheadOffset further along the track from the vehicle's track position. It then picks a
 * lateral offset from a racing line and from nearby vehicles. The angle between the vehicle's
 * facing and the target direction becomes a signed steering value clamped to -1..1. If the
 * vehicle, proxy or track is missing, no input is written.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(VehiclePhysics))]
public class RacerSteering : MonoBehaviour
{
	public bool FollowRacingLine
	{
		get	{ return _followRacingLine; }
		set	{ _followRacingLine = value; }
	}

	///////////////////////////////////////////////////////////////////////////
	// steering private stuff
	///////////////////////////////////////////////////////////////////////////	

	private VehiclePhysics _vehicle;
	private Track _track;
	private VehicleProxy _vehicleProxy;

	[SerializeField]
	private TrackPosition _trackPosition;

	public float steering = 0F;

	public float soberness = 10F;
	public float sensitivity= 0.1F;
	public float lookAheadOffset = 10F;
	public float correctionPow = 2F;
	public float turnAngleCheckOffset = 10F;

	[SerializeField]
	private bool _followRacingLine = true;

	private Vector3 _targetForward = Vector3.zero;
	private Vector3 _targetNormal = Vector3.zero;

	///////////////////////////////////////////////////////////////////////////
	// API
	///////////////////////////////////////////////////////////////////////////

	private void Start()
	{
		_vehicle = GetComponent<VehiclePhysics>();

		if (_vehicle == null)
		{
			Debug.LogError("RacerSteering: No valid VehiclePhysics");
		}

		_track = Track.Instance;
		if (_track == null)
		{
			Debug.LogError("RacerSteering: No valid Track");
		}
	}

	private void LateUpdate()
	{
		// Looked up every frame; input stays untouched until a VehicleProxy child exists.
		_vehicleProxy = _vehicle.GetComponentInChildren<VehicleProxy>();
		if (_vehicleProxy == null)
		{
			return;
		}

		if(_vehicle == null || _vehicleProxy == null || _track == null)
		{
			return;
		}

		steering = 0F;

		// Steering is zero when the track has fewer than two path points or the vehicle is not
		// grounded.
		if(_track.TrackPath.Count > 1 && _vehicle.IsGrounded)
		{
			steering = CalculateSteering();
		}

		_vehicle.inputAnalogueSteering = steering;
	}

	///////////////////////////////////////////////////////////////////////////
	// steering
	///////////////////////////////////////////////////////////////////////////

	private float CalculateSteering()
	{
		float laSteering = 0F;
		_trackPosition = _vehicleProxy.TrackPosition;

		float targetDistance = _trackPosition.distance + lookAheadOffset;
		// Must run before distance moves on, because the offset helpers read
		// _trackPosition.distance and offset and so still see the vehicle's current position.
		_trackPosition.offset = GenerateTargetOffset(_trackPosition.distance, _trackPosition.offset, targetDistance);
		_trackPosition.distance = targetDistance;

		Vector3 targetPosition = _track.TrackToWorldPosition(_trackPosition);
		_targetForward = targetPosition - transform.position;
		_targetForward.Normalize();

		// smooth forward calculation between provided forward, and current position
		Vector3 worldForward = _track.GetWorldForwardForDistance(targetDistance);
		_targetForward = Vector3.Slerp(_targetForward, worldForward, 0.5f);

		// Target forward turned 90 degrees about the vertical axis, to its right side; (0,0,1)
		// becomes (1,0,0).
		_targetNormal = new Vector3(_targetForward.z, _targetForward.y, -_targetForward.x);

		float forwardAngle = Vector3.Angle(transform.forward, _targetForward);
		float normalAngle = Vector3.Angle(transform.forward, _targetNormal);

		float newSteering = forwardAngle;
		newSteering = Mathf.Pow(newSteering, correctionPow);

		float steeringStat = _vehicle.StatsInstance.Steering;
		float steeringSensitivity = sensitivity / steeringStat;
		// Turn sign: with target forward (0,0,1), a vehicle facing (-1,0,1), to the left of the
		// target, is 135 degrees from the normal, which gives positive steering. A higher Steering
		// stat lowers the response.
		newSteering = newSteering * steeringSensitivity * (normalAngle > 90F ? 1 : -1);

		// laSteering starts at zero, so this scales newSteering by Time.deltaTime * soberness,
		// which Mathf.Lerp caps at 1; 0.016 * 10 gives 0.16.
		laSteering = Mathf.Lerp(laSteering, newSteering, Time.deltaTime * soberness);
		
		laSteering = Mathf.Clamp(laSteering, -1F, 1F);

		return laSteering;
	}

	private float GenerateTargetOffset(float startDistance, float startOffset, float targetDistance)
	{
		float targetOffset = startOffset;

		if (_followRacingLine)
		{
			targetOffset = GenerateRacingOffsetForDistance(_trackPosition.distance, _trackPosition.offset, targetDistance);
		}

		targetOffset = AvoidObstacles(_trackPosition.distance, _trackPosition.offset, targetDistance, targetOffset);

		return targetOffset;
	}

	private float GenerateRacingOffsetForDistance(float startDistance, float startOffset, float targetDistance)
	{
		// A window of turnAngleCheckOffset on each side of the target, clipped to the track ends.
		// With 10 and a target at 50, d1 is 40, d2 is 60 and delta is 0.5; with a target at 5, the
		// window is 0 to 15 and delta is 1/3.
		float d1 = Mathf.Max(targetDistance - turnAngleCheckOffset, 0F);
		float d2 = Mathf.Min(targetDistance + turnAngleCheckOffset, _track.TrackDistance);

		float delta = (targetDistance - d1) / (d2 - d1);

		Vector3 pos1 = _track.GetWorldPositionForDistance(d1);
		Vector3 pos2 = _track.GetWorldPositionForDistance(d2);
		Vector3 targetPos = _track.GetWorldPositionForDistance(targetDistance);

		Vector3 centerPoint = Vector3.Lerp(pos1, pos2, delta);
		Vector3 centerDir = (pos2 - pos1).normalized;
		Vector3 centerNorm = Quaternion.Euler(0, 90F, 0) * centerDir;
		Vector3 toCenterDir = centerPoint - targetPos;

		Vector3 toCenterNorm = toCenterDir.normalized;

		float angleOffset = Vector3.Angle(centerDir, toCenterNorm);
		float angleNorm = Vector3.Angle(centerNorm, toCenterNorm);

		float sign = angleOffset > angleNorm ? 1F : -1F;
		// Distance from the track point to the chord between the window ends, signed by the side
		// of the chord it lies on, so sharper bends give larger offsets.
		float offset = sign * toCenterDir.magnitude ;
		return offset;
	}

	private float AvoidObstacles(float startDistance, float startOffset, float targetDistance, float targetOffset)
	{
		List<VehicleProxy> proxies = VehicleManager.Instance.ActiveProxies;
		for (int i = 0; i < proxies.Count; ++i)
		{
			VehicleProxy proxy = proxies[i];
			if (_vehicleProxy == proxy)
			{
				continue;
			}

			float proxyDistance = proxy.TrackPosition.distance;
			float proxyOffset = proxy.TrackPosition.offset;
			Vector3 bounds = proxy.VehicleSetup.collisionBounds.size;
			// Each other vehicle blocks a zone that runs from its length plus lookAheadOffset
			// behind it to its length ahead. The zone reaches further back by its speed when its
			// offset is negative.
			float backBounds = proxyDistance - bounds.z - lookAheadOffset;
			float frontBounds = proxyDistance + bounds.z;

			if (proxyOffset < 0F)
			{
				backBounds -= proxy.Speed;
			}

			bool checkIntersection = startDistance > backBounds && startDistance < frontBounds;
			checkIntersection |= targetDistance > backBounds && targetDistance < frontBounds;

			if (checkIntersection)
			{
				// Inside the zone, a target within bounds.x of the proxy's offset is pushed out to
				// 1.5 bounds.x on its own side: with bounds.x 2 and the proxy at 0, a target at 1
				// moves to 3. Later proxies in the list see earlier pushes.
				if (targetOffset > proxyOffset - bounds.x && targetOffset < proxyOffset + bounds.x)
				{
					float vecOffset = targetOffset - proxyOffset;
					float absOffset = Mathf.Abs(vecOffset);
					// Sign of the side the target is on; a target right on the proxy's offset is
					// pushed to the positive side.
					float signOffset = vecOffset < 0F ? -1F : 1F;

					float pushOffset = (bounds.x * 1.5F) - absOffset;

					targetOffset += (signOffset * pushOffset);
				}
			}
		}

		return targetOffset;
	}

	//////////////////////////////////////////////////////////////////////////////////////////
	// API
	//////////////////////////////////////////////////////////////////////////////////////////

	public void SetActive(bool isActive)
	{
		if (enabled != isActive)
		{
			enabled = isActive;
			// LateUpdate stops while the component is disabled, so the input is zeroed here rather
			// than left at its last value.
			_vehicle.inputAnalogueSteering = 0F;
		}
	}
}
