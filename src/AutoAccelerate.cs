/*
 * Sets a VehiclePhysics's acceleration input every physics step, with no player input. It eases
 * the input down during hard turns, toward full while grounded, and toward zero in the air. When
 * the limiter is on, it zeroes the input above the speed limit.
 */
using UnityEngine;

[RequireComponent(typeof(VehiclePhysics))]
public class AutoAccelerate : MonoBehaviour
{
  [HideInInspector]
  [SerializeField]
  private VehiclePhysics _vehiclePhysics;

  [SerializeField]
  private float _acceleration;

  [SerializeField]
  private bool _speedLimiter;
  private float _maxAcceleration = 1;
  private float _minAcceleration = 0.75f;
  private float _turnDeceleration = 0.1f;
  [SerializeField]
  private float _changeSpeed = 5.0f;
  [SerializeField]
  private float _speedLimit = 30;

  public bool SpeedLimiter {
    get{ return _speedLimiter; }
    set{ _speedLimiter = value; }
  }

  private void OnEnable() {
    InitProperties();
  }

  private void InitProperties() {
    //Init
    if( _vehiclePhysics == null ) {
      _vehiclePhysics = GetComponent<VehiclePhysics>();
    }
  }

  private void FixedUpdate() {
    float timeDelta = Time.deltaTime;

    // A hard turn means steering beyond 0.5 either way. It drains acceleration linearly at 0.1 per
    // second, floored at 0.75.
    if( _vehiclePhysics.IsTurning && Mathf.Abs( _vehiclePhysics.InputSteering ) > 0.5f ) {

      _acceleration -= timeDelta * _turnDeceleration;

      _acceleration = Mathf.Max( _acceleration, _minAcceleration );



    } else if( _vehiclePhysics.IsGrounded ) {

	    // The lerp factor is timeDelta * 5, so with a 0.02 s step it is 0.1: from 0.5 the value
	    // moves to 0.55.
	    _acceleration = Mathf.Lerp( _acceleration, _maxAcceleration, timeDelta * _changeSpeed );

    } else {
      _acceleration = Mathf.Lerp( _acceleration, 0f, timeDelta * _changeSpeed );
    }

    // This runs after the easing, so the next step lerps upward again from zero.
    if( _speedLimiter ) {
      if( _vehiclePhysics.Rigidbody.velocity.magnitude > _speedLimit ) {
        _acceleration = 0;
      }
    }

    _vehiclePhysics.inputAnalogueAcceleration = _acceleration;

  }
}
