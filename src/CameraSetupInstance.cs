using UnityEngine;
using System;

/// <summary>
/// Computes one setup's goal camera pose and zoom each update; CameraFollow blends these outputs.
/// </summary>
public class CameraSetupInstance : MonoBehaviour
{
	public CameraSetup setup;	
	public Transform target;
	public Rigidbody targetRigidbody;
	
	// private stuff for smoothing camera motion
	private Vector3    _velocity = Vector3.zero;
	private Vector3    _offsetDir = Vector3.forward;
	
	private Vector3    _position = Vector3.zero;
	private Quaternion _rotation = Quaternion.identity;
	
	public float	   fieldOfView = 45;
	public float	   orthographicSize = 60;

	private float 	_zoomInDelayTimer;
	private float 	_velocityMagnitude;
	
	[HideInInspector]
	public bool nextUpdateImmediate = false;


	public Action sigShow;
	public Action sigShowCompleted;
	public Action sigHide;
	public Action sigHideCompleted;

	public Vector3 Position { get { return _position; } }
	public Quaternion Rotation { get { return _rotation; } }
	
	public void UpdateCameraInstance(Camera camera, float timeDelta)
	{
		// A negative delta disables smoothing for this update.
		bool useInterpolation = (timeDelta >= 0);

		if (nextUpdateImmediate)
		{
			useInterpolation = false;
		}

		nextUpdateImmediate = false;

		if (setup == null)
		{
			Debug.LogError("CameraSetupInstance.UpdateCameraInstance setup==null!");
			return;
		}

		if (camera == null)
		{
			Debug.LogError("CameraSetupInstance.UpdateCameraInstance camera==null!");
			return;
		}

		if (target == null)
		{
			Debug.LogError("CameraSetupInstance.UpdateCameraInstance target==null!");
			return;
		}
		
		// if we have a valid rigidbody, use it's velocity.
		_velocity = Vector3.zero;
		_velocityMagnitude = 0f;
		
		if (targetRigidbody != null)
		{
			_velocity = targetRigidbody.velocity;
			_velocityMagnitude = _velocity.magnitude;
		}
		
		Quaternion setupRotation = Quaternion.Euler(setup.rotation);

		if (setup.rotateWithTarget)
		{
			Quaternion q = target.rotation;
			
			// if we rotate with velocity, blend in the rotations
			if (setup.rotateWithVelocity && _velocityMagnitude > 1f)
			{
				Quaternion vq = Quaternion.FromToRotation (Vector3.forward, _velocity.normalized);	
				q = Quaternion.Lerp (q, vq, setup.rotateWithVelocityScale);
			}

			Vector3 eq = q.eulerAngles;

			// Only the yaw of the target is kept, so target pitch and roll never tilt the camera.
			setupRotation = Quaternion.Euler (0, eq.y, 0) * setupRotation;
		}
		
		// reverse direction of where we are looking -forward is away from where camera is facing
		Vector3 directionDelta = setupRotation * -Vector3.forward;
		
		//is our setup rotating?
		if (setup.rotateSpeed > 0 && useInterpolation)
		{
			//slerp to better follow on the surface of a cylinder rather than a straight lerp
			_offsetDir = Vector3.Slerp (_offsetDir, directionDelta.normalized, timeDelta * setup.rotateSpeed);
		}
		else
		{
			_offsetDir = directionDelta.normalized;
		}
		
		Vector3 trgPosition = target.TransformPoint(setup.offsetPosition);
		
		// we will raise the foot of the target by offsetPosition but not look point
		// as it was causing the camera to separate
		// from the target
		trgPosition.y = target.position.y + setup.offsetPosition.y;

		Vector3 lookAtTrgPosition = target.TransformPoint(setup.lookAtOffsetPosition);

		Vector3 trgOffsetPosition = trgPosition + _offsetDir.normalized * setup.offsetLength;

		Vector3 camNextPosition = Vector3.zero;
		Quaternion camNextRotation = Quaternion.identity;
		
		// if translate speed is greater then 0 we will blend the position
		// else we will jump to that point
		if (setup.translateSpeed > 0 && useInterpolation)
		{
			// Exponential-style smoothing: each frame closes timeDelta * translateSpeed of the
			// gap, e.g. 2 * 0.016 = 3.2%.
			camNextPosition = Vector3.Lerp (Position, (trgOffsetPosition), timeDelta * setup.translateSpeed);
		}
		else
		{
			camNextPosition = (trgOffsetPosition);
		}
		
		// calculate new direction for look at transform
		Vector3 dirLookAt = lookAtTrgPosition - camNextPosition;
		
		// The setup's z rotation is applied as a roll on top of the look direction.
		camNextRotation = Quaternion.LookRotation(dirLookAt, setup.lookAtUp) * Quaternion.Euler (0, 0, setup.rotation.z);
		
		SetPosition(camNextPosition);
		SetRotation(camNextRotation);

		// now we can update our orthographic or perspective values based
		// on what is the current camera type

		if (camera.orthographic)
		{
			UpdateOrthographicValues(camera, timeDelta, useInterpolation);
		}
		else
		{
			UpdatePerspectiveValues(camera, timeDelta, useInterpolation);
		}
	}

	public void SetPosition(Vector3 position)
	{
		if (_position != position)
		{
			_position = position;
		}
	}

	public void SetRotation(Quaternion rotation)
	{
		if (_rotation != rotation)
		{
			_rotation = rotation;
		}
	}

	float UpdateZoomInDelay(float timeDelta, bool isZoomingIn)
	{
		float zoomInDeltaScale = 1f;
		
		if (isZoomingIn == true)
		{
			// This timer uses scaled Time.deltaTime, not the passed delta, so it halts when time
			// scale is 0.
			_zoomInDelayTimer -= Time.deltaTime;
			bool isDelayedZoomIn = _zoomInDelayTimer > 0f;
			
			if (isDelayedZoomIn == true)
			{
				// use zero to stop it zooming in
				zoomInDeltaScale = setup.zoomInSpeedScale;
			}
			else // make sure we don't get a negative number
			{
				_zoomInDelayTimer = 0f;
			}
		}
		else // reset count down timer
		{
			// Zooming out or holding resets the delay, so each zoom-in waits the full zoomInDelay
			// again.
			_zoomInDelayTimer = setup.zoomInDelay;
		}

		return zoomInDeltaScale;
	}

	/// <summary>
	/// Updates the perspective values.
	/// </summary>
	void UpdatePerspectiveValues(Camera camera, float timeDelta, bool useInterpolation)
	{
		// FIELD OF VIEW UPDATE
		float fieldOfViewMax = setup.minFieldOfView;
		
		// are we past the max velocity?
		if (_velocityMagnitude > setup.maxZoomVelocity)
		{
			// set how much we will zoom out
			fieldOfViewMax = setup.maxFieldOfView;
		}
		else if (_velocityMagnitude > setup.minZoomVelocity)
		{
			// to work out where exactly we are in our threshold, we take off our zoom min velocity and divide by the full threshold
			float funnelAlpha = (_velocityMagnitude - setup.minZoomVelocity) / (setup.maxZoomVelocity - setup.minZoomVelocity);
			fieldOfViewMax = Mathf.Lerp(setup.minFieldOfView, setup.maxFieldOfView, funnelAlpha);
		}
		
		// A smaller goal than the current FOV means zooming in, which is subject to the delay.
		float zoomInDeltaScale = UpdateZoomInDelay(timeDelta, (fieldOfViewMax < fieldOfView));
		
		// if zoom speed is greater then 0 we will blend the field of view
		// else we will jump to that point
		if (setup.zoomSpeed > 0 && useInterpolation)
		{
			fieldOfView = Mathf.Lerp(
				fieldOfView, 
				fieldOfViewMax, 
				setup.zoomSpeed * zoomInDeltaScale * timeDelta
				);
		}
		else
		{
			fieldOfView = fieldOfViewMax;
		}
	}

	/// <summary>
	/// Updates the orthographic values.
	/// </summary>
	void UpdateOrthographicValues(Camera camera, float timeDelta, bool useInterpolation)
	{
		// PROCESS ORTHO CAMERA ZOOM
		float orthographicSizeMax = setup.minOrthoSize;
		
		// are we past the max velocity?
		if (_velocityMagnitude > setup.maxZoomVelocity)
		{
			orthographicSizeMax = setup.maxOrthoSize;
		}
		else if (_velocityMagnitude > setup.minZoomVelocity)
		{
			// to work out where exactly we are in our threshold, we take off our zoom min velocity
			float funnelAlpha = (_velocityMagnitude - setup.minZoomVelocity) / (setup.maxZoomVelocity - setup.minZoomVelocity);
			orthographicSizeMax = Mathf.Lerp(setup.minOrthoSize, setup.maxOrthoSize, funnelAlpha);
		}
		
		float zoomInDeltaScale = UpdateZoomInDelay (timeDelta, (orthographicSizeMax < orthographicSize));

		// if zoom speed is greater then 0 we will blend the orthographic size
		// else we will jump to that point
		if (setup.zoomSpeed > 0 && useInterpolation)
		{
			orthographicSize = Mathf.Lerp(
				orthographicSize, 
				orthographicSizeMax, 
				setup.zoomSpeed * zoomInDeltaScale * timeDelta
				);
		}
		else
		{
			orthographicSize = orthographicSizeMax;
		}
	}
}
