/*
 * Holds one vehicle's per-stat sliders, each limited to 0 to 1 in the inspector, and turns them
 * into final stats through a VehicleStats asset. Each property passes one slider to the matching
 * VehicleStats getter. VehicleStatsRange pairs a stats asset with a range for each slider.
 */
using UnityEngine;

[System.Serializable]
public class VehicleStatsInstance
{
    [Range( 0.0f, 1.0f )]
    public float massXP;
    [Range( 0.0f, 1.0f )]
    public float handlingXP;
    [Range( 0.0f, 1.0f )]
    public float accelerationXP;
    [Range( 0.0f, 1.0f )]
    public float brakingXP;
    [Range( 0.0f, 1.0f )]
    public float topSpeedXP;
    [Range( 0.0f, 1.0f )]
    public float boostXP;
    [Range( 0.0f, 1.0f )]
    public float downForceXP;
    [Range( 0.0f, 1.0f )]
    public float strengthXP;

    /// <summary>
    /// This field is private and has no SerializeField, so Unity does not save it. It must be
    /// assigned through VehicleStats before any stat property is read, or the properties below
    /// throw a NullReferenceException.
    /// </summary>
    private VehicleStats _vehicleStats;
    public VehicleStats VehicleStats
    {
        get { return _vehicleStats; }
        set { _vehicleStats = value; }
    }

    public float Mass { get { return _vehicleStats.Mass( massXP ); } }
    public float Acceleration { get { return _vehicleStats.Acceleration( accelerationXP ); } }
    public float ReverseAcceleration { get { return _vehicleStats.ReverseAcceleration( accelerationXP ); } }
    public float Braking { get { return _vehicleStats.Braking( brakingXP ); } }
    /// <summary>
    /// handlingXP drives three stats: Steering, SteeringWhenDrifting and SpeedForMaxTurn.
    /// accelerationXP drives two, and boostXP drives three.
    /// </summary>
    public float Steering { get { return _vehicleStats.Steering( handlingXP ); } }
    public float SteeringWhenDrifting { get { return _vehicleStats.SteeringWhenDrifting( handlingXP ); } }
    public float SpeedForMaxTurn { get { return _vehicleStats.SpeedForMaxTurn( handlingXP ); } }
    public float TopSpeed { get { return _vehicleStats.TopSpeed( topSpeedXP ); } }
    public float DownForce { get { return _vehicleStats.DownForce( downForceXP ); } }
    public float BoostAcceleration { get { return _vehicleStats.BoostAcceleration( boostXP ); } }
    public float BoostSpeedIncrease { get { return _vehicleStats.BoostSpeedIncrease( boostXP ); } }
    public float MaxBoostAmount { get { return _vehicleStats.MaxBoostAmount( boostXP ); } }
    public float MaxHealth { get { return _vehicleStats.MaxHealth( strengthXP ); } }
}

/// <summary>
/// Holds one range for every slider except strengthXP, each defaulting to the full 0 to 1.
/// </summary>
[System.Serializable]
public class VehicleStatsRange
{
    public VehicleStats stats;
    public MinMaxFloat mass = new MinMaxFloat( 0.0f, 1.0f );
    public MinMaxFloat handling = new MinMaxFloat( 0.0f, 1.0f );
    public MinMaxFloat acceleration = new MinMaxFloat( 0.0f, 1.0f );
    public MinMaxFloat braking = new MinMaxFloat( 0.0f, 1.0f );
    public MinMaxFloat topSpeed = new MinMaxFloat( 0.0f, 1.0f );
    public MinMaxFloat boost = new MinMaxFloat( 0.0f, 1.0f );
    public MinMaxFloat downForce = new MinMaxFloat( 0.0f, 1.0f );
}
