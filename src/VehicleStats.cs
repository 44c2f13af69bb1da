/*
 * A ScriptableObject asset that holds a vehicle model's tuning ranges. Most getters take a
 * parameter t and pass it to the matching MinMaxFloat field's Lerp. Drift fall-off, the drift
 * angle range and the suspension values are returned as they are, with no t. The physic materials
 * are plain public references assigned on the asset.
 */
using UnityEngine;

public class VehicleStats : ScriptableObject
{
    [SerializeField]
    private MinMaxFloat _mass = new MinMaxFloat(0.1f, 0.4f);
    [SerializeField]
    private MinMaxFloat _steering = new MinMaxFloat(50.0f, 100.0f);
    [SerializeField]
    private MinMaxFloat _steeringWhenDrifting = new MinMaxFloat(50.0f, 100.0f);
    [SerializeField]
    private MinMaxFloat _acceleration = new MinMaxFloat(10.0f, 40.0f);
    [SerializeField]
    private MinMaxFloat _reverseAcceleration = new MinMaxFloat(10.0f, 40.0f);
    [SerializeField]
    private MinMaxFloat _braking = new MinMaxFloat(10.0f, 40.0f);
    /// <summary>
    /// Unlike the other ranges, the first value here (30) is larger than the second (10).
    /// </summary>
    [SerializeField]
    private MinMaxFloat _speedForMaxTurn = new MinMaxFloat(30.0f, 10.0f);
    [SerializeField]
    private MinMaxFloat _topSpeed = new MinMaxFloat(35.0f, 50.0f);
    /// <summary>
    /// Both ends are 1.0.
    /// </summary>
    [SerializeField]
    private MinMaxFloat _downForce = new MinMaxFloat(1.0f, 1.0f);
    [SerializeField]
    private float _driftFallOff = 2.0f;
    /// <summary>
    /// This range is returned whole by DriftAngles rather than being sampled with a t.
    /// </summary>
    [SerializeField]
    private MinMaxFloat _driftAngles = new MinMaxFloat(6.0f, 10.0f);
    [SerializeField]
    private MinMaxFloat _boostAcceleration = new MinMaxFloat(5.0f, 10.0f);
    [SerializeField]
    private MinMaxFloat _boostSpeedIncrease = new MinMaxFloat(5.0f, 15.0f);
    [SerializeField]
    private MinMaxFloat _maxBoostAmount = new MinMaxFloat(1.0f, 10.0f);

    [SerializeField]
    private MinMaxFloat _maxHealth = new MinMaxFloat(80.0f, 200.0f);

    /// <summary>
    /// Read by VehicleSetupInstance for each wheel's suspension spring, together with the damper
    /// below.
    /// </summary>
    [SerializeField]
    private float _suspensionSpring = 50000.0f;
    [SerializeField]
    private float _suspensionDamper = 3000.0f;
    /// <summary>
    /// Exposed through SuspensionTargetPosition; VehicleSetupInstance sets each wheel's target
    /// position to a fixed 0.5 rather than reading this value.
    /// </summary>
    [SerializeField]
    private float _suspensionTargetPosition = 0.0f;

    // public physic materials 
    public PhysicMaterial vehicleMaterial;
    public PhysicMaterial damagedMaterial;

    /// <summary>
    /// Each t-taking getter passes t unchanged to its range, so the caller decides where within the
    /// range the result falls.
    /// </summary>
    public float Mass( float t ) { return _mass.Lerp( t ); }
    public float Steering( float t )
    {
        return _steering.Lerp( t );
    }
    public float SteeringWhenDrifting( float t )
    {
        return _steeringWhenDrifting.Lerp( t );
    }
    public float Acceleration( float t ) { return _acceleration.Lerp( t ); }
    public float ReverseAcceleration( float t ) { return _reverseAcceleration.Lerp( t ); }
    public float Braking( float t ) { return _braking.Lerp( t ); }
    public float SpeedForMaxTurn( float t ) { return _speedForMaxTurn.Lerp( t ); }
    public float TopSpeed( float t ) { return _topSpeed.Lerp( t ); }
    public float DownForce( float t ) { return _downForce.Lerp( t ); }
    public float DriftFallOff { get { return _driftFallOff; } }
    public MinMaxFloat DriftAngles { get { return _driftAngles; } }
    public float BoostAcceleration( float t ) { return _boostAcceleration.Lerp( t ); }
    public float BoostSpeedIncrease( float t ) { return _boostSpeedIncrease.Lerp( t ); }
    public float MaxBoostAmount( float t ) { return _maxBoostAmount.Lerp( t ); }
    public float MaxHealth( float t ) { return _maxHealth.Lerp( t ); }
    public float SuspensionSpring { get { return _suspensionSpring; } }
    public float SuspensionDamper { get { return _suspensionDamper; } }
    public float SuspensionTargetPosition { get { return _suspensionTargetPosition; } }
}
