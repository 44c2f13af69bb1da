/*
 * Drives one vehicle's Rigidbody from steering, throttle, brake and handbrake input, and tracks
 * its boost, drift, damage and destruction states. Update merges digital and analogue input, moves
 * the steering mode between None and Turn, and counts grounded wheels. FixedUpdate then runs
 * boost, drift, steering, engine force, airborne correction, a damaged-to-destroyed timer and
 * wheel friction. It finishes by committing the rotation held in _rotationTweak with MoveRotation,
 * because steering and KeepUpright change that field rather than the transform. Start calls Reinit
 * to wire the sibling components, and StatsInstance must be assigned from outside or FixedUpdate
 * does nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// VehiclePhysics for each vehicle prefab.
/// </summary>
[RequireComponent(typeof(VehicleSetupInstance))]
public class VehiclePhysics : MonoBehaviour, IScriptReloadListener
{
    /// <summary>
    /// Supplies the wheel colliders (slots 0 and 1 treated as front, 2 and up as rear), the box
    /// collider and the vehicle stats used for drift angles and physics materials; fetched in
    /// InitProperties.
    /// </summary>
    private VehicleSetupInstance _setupInstance;
    public VehicleSetupInstance SetupInstance { get { return _setupInstance; } }

    /// <summary>
    /// Read for top speed, acceleration, steering and boost limits; nothing in this class assigns
    /// it except this setter, so while it is null FixedUpdate returns before any physics step and
    /// IncrementBoostAmount ignores gains.
    /// </summary>
    private VehicleStatsInstance _statsInstance;
    public VehicleStatsInstance StatsInstance { get { return _statsInstance; } set { _statsInstance = value; } }

    /// <summary>
    /// Write-only; goes through SetPosition so the interpolation component is reset together with
    /// the move.
    /// </summary>
    public Vector3 Position { set { SetPosition(value); } }

    public Transform centerOfMass;
    public Transform engineForcePosition;
    /// <summary>
    /// When true and boost is enabled, UpdateBoost starts boosting by itself once the meter reaches
    /// autoBoostThreshold of the maximum; e.g. maximum 1 and threshold 0.2 start boost at 0.2.
    /// </summary>
    public bool autoBoost = true;
    [SerializeField]
    private bool _boostEnabled = true;
    public float autoBoostThreshold = 0.2f; // amount boost is filled before automatically activating boost.
    [SerializeField]
    private bool _boostActive = false;
    [SerializeField]
    private float _boostAmount;
    /// <summary>
    /// Overwritten from the stats maximum on every UpdateBoost, so the serialized value only
    /// matters until the first physics step.
    /// </summary>
    [SerializeField]
    private float _maxBoost = 1;
    public PhysicsMode physicsMode = PhysicsMode.SoltaniaPhysics;
    public float gripForce;
    /// <summary>
    /// Set to 1 when a drift starts, decays while the slide angle stays under the minimum, and is
    /// set back to 0 when the drift ends; it blends the steering rate toward SteeringWhenDrifting,
    /// and under 0.01 it lets UpdateSidewaysDrag pull the nose toward the velocity.
    /// </summary>
    [Range(0, 1)]
    public float driftAmount;
    /// <summary>
    /// Degrees between the velocity (vehicle-up part removed) and the facing direction, recomputed
    /// each step only while drifting.
    /// </summary>
    public float driftAngle;
    /// <summary>
    /// Seconds between becoming damaged and being flagged destroyed; e.g. 3 s at a 0.02 s fixed
    /// step is 150 steps.
    /// </summary>
    [SerializeField]
    private float _damagedToDestroyedDuration = 3f;
    /// <summary>
    /// Bounds of the random upward velocity change from the damage impulse in SetDamaged, since
    /// that impulse is scaled by mass.
    /// </summary>
    private float _minExplosionForce = 8f;
    private float _maxExplosionForce = 14f;

    public bool BoostEnabled { get { return _boostEnabled; } }

    public bool BoostActive { get { return _boostActive; } }

    public float BoostAmount { get { return _boostAmount; } }

    /// <summary>
    /// inputDigitalSteering is a running count changed by OnDigitalInputHorizontal, and any nonzero
    /// digital steering overrides the analogue value in UpdateInput.
    /// </summary>
    [Header("Input - Digital")]
    [Range(-1, 1)]
    public int inputDigitalSteering;
    [Range(0, 1)]
    public int inputDigitalAcceleration;
    [Range(0, 1)]
    public int inputDigitalBrake;
    [Range(0, 1)]
    public int inputDigitalHandbrake;
    /// <summary>
    /// Combined with the digital inputs by taking the larger value for throttle, brake and
    /// handbrake; e.g. analogue throttle 0.4 with digital 1 gives 1.
    /// </summary>
    [Header("Input - Analogue")]
    [Range(-1, 1)]
    public float inputAnalogueSteering;
    [Range(0, 1)]
    public float inputAnalogueAcceleration;
    [Range(0, 1)]
    public float inputAnalogueBrake;
    [Range(0, 1)]
    public float inputAnalogueHandbrake;

    [SerializeField]
    private SteeringMode _steeringMode;
    public SteeringMode SteeringMode { get { return _steeringMode; } }
    public bool IsTurning { get { return _steeringMode == SteeringMode.Turn; } }
    public bool IsDrifting { get { return _steeringMode == SteeringMode.Drift; } }
    /// <summary>
    /// True when at least one wheel was grounded at the last Update count.
    /// </summary>
    public bool IsGrounded { get { return _wheelsOnGround > 0; } }

    public float TopSpeed { get { return _topSpeed; } }

    public bool IsDamaged { get { return _isDamaged; } }

    public float InputSteering { get { return _inputSteering; } }

    public Rigidbody Rigidbody { get { return _rigidbody; } }

    public VehicleDamage VehicleDamage { get { return _vehicleDamage; } }

    /// <summary>
    /// Action fields are null-checked before each call; sigDriftActive reports the drift amount
    /// every step while drifting and 0 when a drift ends, and sigBoostChanged passes the vehicle,
    /// the new amount and the maximum.
    /// </summary>
    [Header("Events")]
    public Action sigTurnBegin;
    public Action sigTurnEnd;
    public Action<float> sigTurnActive;
    public Action sigDriftBegin;
    public Action sigDriftEnd;
    public Action<float> sigDriftActive;
    public Action<VehiclePhysics> sigOpponentTakedown;
    public Action sigBoostBegin;
    public Action sigBoostEnd;
    public Action<VehiclePhysics, float, float> sigBoostChanged;
    public BoolEvent sigDamageChanged;
    public Action<VehiclePhysics> sigOnVehicleDamaged;
    public Action<VehiclePhysics> sigOnVehicleDestroyed;

    [Header("Debug")]
    public bool alwaysShowGizmos;
    /// <summary>
    /// Recomputed every Update; FixedUpdate reads whatever count the latest frame left.
    /// </summary>
    [SerializeField]
    private int _wheelsOnGround;
    /// <summary>
    /// Horizontal speed with world y removed, recorded at the end of each FixedUpdate, so
    /// KeepUpright works from the previous step's values.
    /// </summary>
    [SerializeField]
    private float _speed;
    [SerializeField]
    private float _topSpeed;
    [SerializeField]
    private Vector3 _velocity;
    [SerializeField]
    private bool _isDamaged;
    [SerializeField]
    private bool _isDestroyed;
    /// <summary>
    /// Accumulates physics time while damaged and not yet destroyed; Reinit sets it back to zero.
    /// </summary>
    private float _damagedTimer;

    /// <summary>
    /// While true, FixedUpdate keeps the _rotationTweak captured by Reinit instead of refreshing it
    /// from the transform.
    /// </summary>
    private bool _firstRun = true;

    private Rigidbody _rigidbody;
    private VehicleDamage _vehicleDamage;
    private FixedUpdateInterpolation _fixedUpdateInterpolation;

    private float _inputSteering;
    private float _inputAcceleration;
    private float _inputBrake;
    private float _inputHandbrake;
    /// <summary>
    /// Stiffness written to every wheel's forward and sideways friction each step: 1 while touching
    /// another vehicle, damaged or destroyed, otherwise decaying toward 0.
    /// </summary>
    private float _wheelFrictionStiffness = 0;
    /// <summary>
    /// Target rotation for this step's MoveRotation; reseeded from the transform at the start of
    /// each step, then adjusted by steering and KeepUpright.
    /// </summary>
    private Quaternion _rotationTweak;
    /// <summary>
    /// Previous health reported by VehicleDamage, used to measure each drop; it starts at 0, so the
    /// first report cannot cancel boost.
    /// </summary>
    private float _lastHealth;

    /// <summary>
    /// Tuning for UpdateSidewaysDrag: gripSpeed and velocityModScale scale the grip torque,
    /// angularDrag the per-step spin damping.
    /// </summary>
    public float gripSpeed = 100;
    public float velocityModScale = 0.5f;
    public float angularDrag = 5;
    /// <summary>
    /// Together with maxAcc, sets the engine push and the air-resistance ceiling in
    /// ApplyEnginePower; with both at 120 the push is a constant 120 per unit of throttle.
    /// </summary>
    float minAcc = 120;
    float maxAcc = 120;

    /// <summary>
    /// Other vehicles currently in contact, added on collision enter and removed on exit; while any
    /// remain, wheel friction stays at full stiffness.
    /// </summary>
    private HashSet<VehiclePhysics> _touchingVehicles = new HashSet<VehiclePhysics>();

    /// <summary>
    /// RealPhysics drives wheel collider steer angles and torques; SoltaniaPhysics turns the body
    /// and rotates the velocity directly, pushes with forces and adds the sideways grip correction.
    /// </summary>
    public enum PhysicsMode
    {
        RealPhysics,
        SoltaniaPhysics,
    }

    /// <summary>
    /// Resetting health as well gives each spawned vehicle a full clean state.
    /// </summary>
    void Start()
    {
        Reinit(true);
    }

    /// <summary>
    /// Only rewires components and event handlers; unlike Reinit it keeps motion, damage and boost
    /// state.
    /// </summary>
    public void OnScriptReload()
    {
        InitProperties();
    }

    private void InitProperties()
    {
        _rigidbody = GetComponent<Rigidbody>();
        if (_rigidbody == null)
        {
            Debug.LogWarning("No Rigidbody for VehiclePhysics!");
        }

        _vehicleDamage = GetComponent<VehicleDamage>();
        if (_vehicleDamage != null)
        {
            // Removed first, so a Reinit does not add the handlers a second time.
            _vehicleDamage.sigZeroHealth -= OnZeroHealth;
            _vehicleDamage.sigZeroHealth += OnZeroHealth;
            _vehicleDamage.sigHealthChanged -= OnHealthChanged;
            _vehicleDamage.sigHealthChanged += OnHealthChanged;
        }

        _setupInstance = GetComponent<VehicleSetupInstance>();
        if (_setupInstance != null)
        {
            _setupInstance.sigSetupChanged -= OnVehicleSetupChanged;
            _setupInstance.sigSetupChanged += OnVehicleSetupChanged;
            // Called once directly so the mass matches the current setup without waiting for a
            // change event.
            OnVehicleSetupChanged(_setupInstance.Setup);
        }
        else
        {
            Debug.LogWarning("No VehicleSetupInstance for VehiclePhysics!");
        }

        _fixedUpdateInterpolation = GetComponent<FixedUpdateInterpolation>();
    }

    /// <summary>
    /// Reinitializes all properties.
    /// </summary>
    public void Reinit(bool resetHealth)
    {
        // Runs first so the Rigidbody and VehicleDamage references used below are current.
        InitProperties();

        // Returns early when the vehicle is already undamaged, so a first start changes no
        // material or wheels; after damage it restores the normal material and enables every
        // wheel.
        SetDamaged(false);
        _isDestroyed = false;
        _damagedTimer = 0;

        _rigidbody.velocity = Vector3.zero;
        _rigidbody.angularVelocity = Vector3.zero;
        // Seeds the pending rotation with the current pose so the first FixedUpdate, which skips
        // the refresh, holds the vehicle where it is.
        _rotationTweak = transform.rotation;
        SetBoostActive(false);

        if (resetHealth && _vehicleDamage != null)
        {
            _vehicleDamage.Reinit();
        }

        _touchingVehicles.Clear();

        _velocity = Vector3.zero;
        _speed = 0;

        if (_fixedUpdateInterpolation != null)
        {
            _fixedUpdateInterpolation.Reinit();
        }
        _firstRun = true;
    }

    void Update()
    {
        // Input is resolved per rendered frame, and FixedUpdate uses the latest combined values.
        UpdateInput();
        // Null wheel slots are skipped and do not count as grounded.
        _wheelsOnGround = 0;
        for (int i = 0; i < _setupInstance.wheelColliders.Length; i++)
        {
            WheelColliderSource wheelCollider = _setupInstance.wheelColliders[i];
            if (wheelCollider == null)
            {
                continue;
            }
            if (wheelCollider.IsGrounded)
            {
                _wheelsOnGround += 1;
            }
        }
    }

    void UpdateInput()
    {
        // Digital steering wins whenever it is nonzero; e.g. analogue 0.3 with digital -1 gives
        // -1, while digital 0 leaves 0.3.
        float steeringTotal = inputAnalogueSteering;
        if (inputDigitalSteering != 0)
        {
            steeringTotal = inputDigitalSteering;
        }
        _inputAcceleration = Mathf.Max(inputDigitalAcceleration, inputAnalogueAcceleration);
        _inputBrake = Mathf.Max(inputDigitalBrake, inputAnalogueBrake);
        _inputHandbrake = Mathf.Max(inputDigitalHandbrake, inputAnalogueHandbrake);

        // Turn drops back to None when steering is released and None becomes Turn when steering is
        // applied; Drift is left alone here and ends through UpdateDrift, CancelDrift or damage.
        if (_steeringMode == SteeringMode.Turn && steeringTotal == 0)
        {
            SetSteeringMode(SteeringMode.None);
        }
        _inputSteering = steeringTotal;

        if (_steeringMode == SteeringMode.None && Mathf.Abs(_inputSteering) > 0)
        {
            SetSteeringMode(SteeringMode.Turn);
        }
    }

    /// <summary>
    /// End callbacks for the old mode run before the field changes and begin callbacks after it, so
    /// a sigTurnBegin listener already sees the new mode; asking for the current mode does nothing.
    /// </summary>
    void SetSteeringMode(SteeringMode steeringMode)
    {
        if (_steeringMode != steeringMode)
        {
            if (_steeringMode == SteeringMode.Drift)
            {
                OnDriftEnd();
            }
            if (_steeringMode == SteeringMode.Turn)
            {
                OnTurnEnd();
            }

            _steeringMode = steeringMode;

            if (_steeringMode == SteeringMode.Drift)
            {
                OnDriftBegin();
            }
            if (_steeringMode == SteeringMode.Turn)
            {
                OnTurnBegin();
            }
        }
    }

	void FixedUpdate ()
    {
        if (!enabled)
        {
            return;
        }
        // Inside FixedUpdate Unity's Time.deltaTime returns the fixed timestep, so delta is the
        // physics step length.
        float delta = Time.deltaTime;

        if (_statsInstance == null)
        {
            return;
        }

        if (_setupInstance == null)
        {
            return;
        }

        // Skipped on the first step after Reinit, keeping the rotation Reinit captured.
        if (!_firstRun)
        {
            _rotationTweak = transform.rotation;
        }

        UpdateWheelFriction();

        // Boost raises the top speed, which lowers airT at the same speed in ApplyEnginePower and
        // so raises the speed where push and air resistance balance.
        _topSpeed = _statsInstance.TopSpeed;
        if (_boostActive)
        {
            _topSpeed += _statsInstance.BoostSpeedIncrease;
        }

        // A damaged vehicle gets no boost, drift, steering, engine or upright control and is left
        // to the physics engine apart from the friction below.
        if (!_isDamaged)
        {
            UpdateBoost(delta);
            UpdateDrift(delta);

            UpdateCenterOfMass();
            ApplySteering();
            ApplyEnginePower();
            KeepUpright();
        }

        // UpdateSidewaysDrag itself returns while damaged or airborne.
        if (physicsMode == PhysicsMode.SoltaniaPhysics)
        {
            UpdateSidewaysDrag();
        }

        // if damaged, wait for damaged to destroyed delay
        if (_isDamaged && !_isDestroyed)
        {
            _damagedTimer += delta;

            if (_damagedTimer >= _damagedToDestroyedDuration)
            {
                // Set once: the enclosing check fails from then on, so the destroyed event fires a
                // single time until Reinit clears the flag.
                _isDestroyed = true;
                if (sigOnVehicleDestroyed != null)
                {
                    sigOnVehicleDestroyed(this);
                }
            }
        }

        // Applied after the control steps so contact with another vehicle or damage gives full
        // grip in this same step.
        ApplyWheelFriction();

        // Commits steering and upright correction as one rotation; the steering methods change
        // only _rotationTweak, not the transform.
        _rigidbody.MoveRotation(_rotationTweak);

        _velocity = _rigidbody.velocity;
        // World y is removed, so falling speed does not count toward _speed.
        Vector3 speedVelocity = _velocity;
        speedVelocity.y = 0;
        _speed = speedVelocity.magnitude;

        _firstRun = false;
    }

    private void UpdateWheelFriction()
    {
        // After the last contact ends, stiffness falls by 5 per second, from 1 to 0 in 0.2 s, and
        // the clamp holds it at 0.
        if (_touchingVehicles.Count > 0 || _isDamaged || _isDestroyed)
        {
            _wheelFrictionStiffness = 1f;
        }
        else
        {
            _wheelFrictionStiffness -= (Time.deltaTime) * 5;
            _wheelFrictionStiffness = Mathf.Clamp01(_wheelFrictionStiffness);
        }
    }

    /// <summary>
    /// Apply friction to all wheels
    /// </summary>
    private void ApplyWheelFriction()
    {
		SetWheelFrictionStiffness (WheelSet.AllWheels, _wheelFrictionStiffness);
    }

    /// <summary>
    /// StartBoost and StopBoost do nothing while boost is disabled; SetBoostActive additionally
    /// refuses activation while damaged.
    /// </summary>
    public void StartBoost()
    {
        if (_boostEnabled)
        {
            SetBoostActive(true);
        }
    }

    public void StopBoost()
    {
        if (_boostEnabled)
        {
            SetBoostActive(false);
        }
    }

    /// <summary>
    /// Disabling does not stop a boost already running; it blocks manual start and stop, auto
    /// activation and boost gains.
    /// </summary>
    public void SetBoostEnabled(bool enabled)
    {
        if (_boostEnabled != enabled)
        {
            _boostEnabled = enabled;
        }
    }

    /// <summary>
    /// Set whether or not the vehicle is boosting.
    /// </summary>
    /// <param name="active"></param>
    public void SetBoostActive(bool active)
    {
        // Activation is refused while damaged, but deactivation always goes through.
        if (IsDamaged && active)
        {
            return;
        }

        if (_boostActive != active)
        {
            _boostActive = active;

            // Starting a boost ends any drift through CancelDrift, which also turns the velocity
            // along the facing direction.
            if (active && _steeringMode == SteeringMode.Drift)
            {
                CancelDrift();
            }

            if (active)
            {
                if (sigBoostBegin != null)
                {
                    sigBoostBegin();
                }
            }
            else
            {
                if (sigBoostEnd != null)
                {
                    sigBoostEnd();
                }
            }
        }
    }

    /// <summary>
    /// Update the boosting status; automatically activate boost, or drain boost if boosting.
    /// </summary>
    /// <param name="delta"></param>
    private void UpdateBoost(float delta)
    {
        // Refreshed each step so a changed stats maximum moves the auto-boost threshold.
        _maxBoost = _statsInstance.MaxBoostAmount;

        if (_boostActive)
        {
            // if boosting, drain boost, and deactivate when out of boost
            SetBoostAmount(_boostAmount - delta);
            // The meter drains at one unit per second of physics time; from an auto start at 0.2
            // that is 10 steps of 0.02 s before boost turns off here.
            if (_boostAmount <= 0)
            {
                SetBoostActive(false);
            }
        }
        else if (autoBoost && _boostEnabled)
        {
            // if not boosting, and auto boost enabled, activate boost when filled past the threshold
            if (_boostAmount >= (_maxBoost * autoBoostThreshold))
            {
                SetBoostActive(true);
            }
        }
    }

    /// <summary>
    /// Increments the current boost.
    /// </summary>
    /// <param name="amount"></param>
    public void IncrementBoostAmount(float amount)
    {
        // Guarded because SetBoostAmount reads the stats maximum.
        if (_statsInstance == null)
        {
            return;
        }

        if (_boostEnabled)
        {
            SetBoostAmount(_boostAmount + amount);
        }
    }

    /// <summary>
    /// Sets the current boost.
    /// </summary>
    /// <param name="amount"></param>
    public void SetBoostAmount(float amount)
    {
        // Clamps into 0 to the stats maximum and signals only on a real change; e.g. maximum 1,
        // current 0.9, adding 0.5 stores 1, and adding again signals nothing.
        float maxBoostAmount = _statsInstance.MaxBoostAmount;
        amount = Mathf.Clamp(amount, 0, maxBoostAmount);
        if (_boostAmount != amount)
        {
            _boostAmount = amount;
            if (sigBoostChanged != null)
            {
                sigBoostChanged(this, _boostAmount, maxBoostAmount);
            }
        }
    }

    /// <summary>
    /// Fills the boost meter to maximum
    /// </summary>
    public void FillBoost()
    {
        // Goes through SetBoostAmount so sigBoostChanged fires; unlike IncrementBoostAmount it
        // ignores whether boost is enabled.
        float maxBoostAmount = _statsInstance.MaxBoostAmount;
        SetBoostAmount(maxBoostAmount);
    }

    /// <summary>
    /// Transforms the supplied velocity to local space, remove the y (grounded) component, and transforms back to world space.
    /// </summary>
    /// <param name="velocity"></param>
    /// <returns></returns>
    private Vector3 RemoveGravityFromVelocity(Vector3 velocity)
    {
        // The removed axis is the vehicle's own up, so on a slope the component along the slope
        // normal goes, not the world vertical one.
        velocity = transform.InverseTransformVector(velocity);
        velocity.y = 0;
        return transform.TransformVector(velocity);
    }

    /// <summary>
    /// Positions the centre of mass at the specified transform, which is authored in the vehicle prefabs.
    /// </summary>
    void UpdateCenterOfMass()
    {
        if (centerOfMass != null)
        {
            // The marker's localPosition is used as is, so it matches the body's local space when
            // the marker is a direct child of the vehicle root.
            _rigidbody.centerOfMass = centerOfMass.localPosition;
        }
    }

    /// <summary>
    /// Called during FixedUpdate; updates the drift amount and angle, and cancels drift if incorrect.
    /// Also switches out of Drift steering mode when the drift has run out or the vehicle leaves the ground.
    /// </summary>
    /// <param name="delta"></param>
    private void UpdateDrift(float delta)
    {
        if (_steeringMode != SteeringMode.Drift)
        {
            return;
        }

        // The velocity has its vehicle-up part removed so climbing or falling does not add to the
        // measured slide angle.
        Vector3 driftForwardDir = RemoveGravityFromVelocity(_rigidbody.velocity).normalized;
        Vector3 vehicleFowardDir = transform.rotation * Vector3.forward;

        driftAngle = Vector3.Angle(driftForwardDir, vehicleFowardDir);
        VehicleStats vehicleStats = _setupInstance.Setup.vehicleStats;
        // Below the minimum angle the drift fades at DriftFallOff per second; above the maximum it
        // is restored to full; e.g. a fall-off of 2 from 1 goes negative after just over 0.5 s of
        // shallow sliding.
        if (driftAngle < vehicleStats.DriftAngles.min)
        {
            driftAmount -= (delta * vehicleStats.DriftFallOff);
        }
        if (driftAngle > vehicleStats.DriftAngles.max)
        {
            driftAmount = 1;
        }

        // Leaving Drift runs OnDriftEnd through SetSteeringMode, which sets driftAmount to 0 and
        // reports it.
        if (driftAmount < 0 || !IsGrounded)
        {
            SetSteeringMode(SteeringMode.Turn);
        }
        else
        {
            if (sigDriftActive != null)
            {
                sigDriftActive(driftAmount);
            }
        }
    }

    private void OnDriftBegin()
    {
        // Starting at 1 gives a new drift the full SteeringWhenDrifting rate and stops the
        // velocity from following the body.
        driftAmount = 1;
        if (sigDriftBegin != null)
        {
            sigDriftBegin();
        }
    }

    private void OnDriftEnd()
    {
        driftAmount = 0;
        if (sigDriftActive != null)
        {
            sigDriftActive(driftAmount);
        }
        if (sigDriftEnd != null)
        {
            sigDriftEnd();
        }
    }

    private void OnTurnBegin()
    {
        if (sigTurnBegin != null)
        {
            sigTurnBegin();
        }
    }

    private void OnTurnEnd()
    {
        if (sigTurnEnd != null)
        {
            sigTurnEnd();
        }
    }

    public enum WheelSet
    {
        FrontWheels,
        RearWheels,
        AllWheels
    }

    /// <summary>
    /// With four wheels, FrontWheels covers slots 0 and 1, RearWheels slots 2 and 3, and AllWheels
    /// every slot; each curve is read, its stiffness changed and assigned back to the collider.
    /// </summary>
    private void SetWheelFrictionStiffness(WheelSet wheelSet, float stiffness)
    {
        int minIndex = 0;
        int maxIndex = _setupInstance.wheelColliders.Length;
        if (wheelSet == WheelSet.RearWheels)
        {
            minIndex = 2;
        }
        else if (wheelSet == WheelSet.FrontWheels)
        {
            maxIndex = 2;
        }
        for (int i = minIndex; i < maxIndex; i++)
        {
            WheelColliderSource wheelCollider = _setupInstance.wheelColliders[i];
            if (wheelCollider == null)
            {
                continue;
            }
            WheelFrictionCurveSource curve = wheelCollider.sidewaysFriction;
            curve.stiffness = stiffness;
            wheelCollider.sidewaysFriction = curve;

            WheelFrictionCurveSource wheelFrictionCurveForward = wheelCollider.forwardFriction;
            wheelFrictionCurveForward.stiffness = stiffness;
            wheelCollider.forwardFriction = wheelFrictionCurveForward;
        }
    }

    /// <summary>
    /// Applies steering based on SteeringMode and PhysicsMode.
    /// </summary>
    private void ApplySteering()
    {
        switch (physicsMode)
        {
            case PhysicsMode.RealPhysics:
                ApplySteering_WheelSteering();
                break;
            case PhysicsMode.SoltaniaPhysics:
                ApplySteering_RotateVelocity();
                break;
        }
    }

    private void ApplySteering_WheelSteering()
    {
        Vector3 velocity = RemoveGravityFromVelocity(_rigidbody.velocity);

        // Steering scales with speed up to SpeedForMaxTurn, so a standing car gets no steer; e.g.
        // speed 10 against 20 gives half.
        float speedT = Mathf.Min(velocity.magnitude / _statsInstance.SpeedForMaxTurn, 1);

        float turn = _statsInstance.Steering;
        float driftTurn = _statsInstance.SteeringWhenDrifting;
        turn = Mathf.Lerp(turn, driftTurn, driftAmount);
        // While drifting the front wheels are held straight.
        float carTurn = _inputSteering * speedT * turn * 0.05f;

        if (IsDrifting)
        {
            carTurn = 0;
        }

        // Only the first two slots receive the steering angle.
        for (int i = 0; i < 2; i++)
        {
            WheelColliderSource wheelCollider = _setupInstance.wheelColliders[i];
            if (wheelCollider == null)
            {
                continue;
            }
            wheelCollider.SteerAngle = carTurn;
        }

        float rearBrakeTorque = _inputHandbrake > 0 ? 90 : 0;
        Debug.Log("rearBrakeTorque=" + rearBrakeTorque.ToString("N2"));
        for (int i = 2; i < 4; i++)
        {
            WheelColliderSource wheelCollider = _setupInstance.wheelColliders[i];
            if (wheelCollider == null)
            {
                continue;
            }
            wheelCollider.SteerAngle = rearBrakeTorque;
        }
    }


    private void ApplySteering_RotateVelocity()
    {
        if (_isDamaged)
        {
            return;
        }
        // if nothing pressed, do nothing
        if (Mathf.Abs(_inputSteering) < 0.01f)
        {
            return;
        }
        Vector3 v = RemoveGravityFromVelocity(_rigidbody.velocity);
        // E.g. speed 10 and SpeedForMaxTurn 20 give 0.5; at or above 20 the factor caps at 1.
        float speedT = Mathf.Min(v.magnitude / _statsInstance.SpeedForMaxTurn, 1);

        int dir = 1;
        // Steering flips when braking harder than accelerating while moving backwards, so
        // reversing turns the opposite way; every other case keeps dir at 1.
        if (_inputAcceleration < _inputBrake && Vector3.Dot(v.normalized, transform.forward) < 0)
        {
            dir = -1;
        }
        else if (_inputAcceleration > _inputBrake && Vector3.Dot(v.normalized, transform.forward) > 0)
        {
            dir = 1;
        }
        speedT *= dir;

        float turn = _statsInstance.Steering;
        float driftTurn = _statsInstance.SteeringWhenDrifting;
        turn = Mathf.Lerp(turn, driftTurn, driftAmount);
        // Degrees turned this step; e.g. rate 90, speed factor 0.5, full input and a 0.02 s step
        // give 0.9 degrees.
        float angle = turn * speedT * _inputSteering * Time.deltaTime;

        Quaternion rotationTweakZ = Quaternion.AngleAxis(angle, transform.up);
        // The body turns by the full angle about its own up axis.
        _rotationTweak = rotationTweakZ * _rigidbody.rotation;

        // The velocity follows the body by this factor: fully on the ground, a quarter about world
        // up in the air, and 1 minus driftAmount while drifting, so at full drift the body turns
        // while the car keeps sliding along its old path.
        float rigidbodyAngleFactor = 1;
        Vector3 angleAxis = transform.up;
        if (!IsGrounded)
        {
            rigidbodyAngleFactor = 0.25f;
            angleAxis = Vector3.up;
        }
        else if (IsDrifting)
        {
            rigidbodyAngleFactor = 1 - driftAmount;
        }
        float rigidbodyTurn = angle * rigidbodyAngleFactor;
        Quaternion rotationTweakY = Quaternion.AngleAxis(rigidbodyTurn, angleAxis);
        // Rotating velocity and angular velocity together changes direction without changing
        // speed.
        _rigidbody.velocity = rotationTweakY * _rigidbody.velocity;
        _rigidbody.angularVelocity = rotationTweakY * _rigidbody.angularVelocity;
    }

    /// <summary>
    /// Update sideways drag for improved handling.
    /// </summary>
    private void UpdateSidewaysDrag()
    {
        if (!IsGrounded || _isDamaged)
        {
            return;
        }
        // Under 1 unit per second neither the grip torque nor the spin damping below is applied.
        if (_rigidbody.velocity.magnitude < 1)
        {
            return;
        }

        Vector3 velocity = _rigidbody.velocity;
        Vector3 localVelocity = transform.InverseTransformVector(velocity);
        localVelocity.y = 0;
        velocity = transform.TransformVector(localVelocity);

        // The grip torque runs only when not drifting, so a drift can keep its slide angle.
        if (driftAmount < 0.01f)
        {

            Vector3 vn = velocity.normalized;

            float angle = Vector3.Angle(transform.forward, vn);

            // Torque about forward cross velocity turns the nose toward the direction of travel,
            // growing with slip angle and speed; e.g. 10 degrees at speed 20, velocityModScale
            // 0.5, gripSpeed 100 and a 0.02 s step give 10 × 100 × 0.2 = 200 times the cross
            // vector.
            Vector3 cross = Vector3.Cross(transform.forward, vn);

            float velocityMod = velocity.magnitude * velocityModScale;
            velocityMod *= Time.deltaTime;

            Vector3 addForce = cross * angle * gripSpeed * velocityMod;
            _rigidbody.AddTorque(addForce, ForceMode.Acceleration);
        }
        Vector3 angularVelocity = _rigidbody.angularVelocity;
        // Removes angularDrag × 0.02 of the spin each step, also while drifting; with 5 the spin
        // keeps 90% per step, and the factor stays between 0 and 1 only while angularDrag is at
        // most 50.
        angularVelocity -= angularVelocity * angularDrag * 0.02f;
        _rigidbody.angularVelocity = angularVelocity;
    }

    /// <summary>
    /// Applies the acceleration force via AddForceAtPosition, which allows up/down movement on slopes.
    /// </summary>
    private void ApplyEnginePower()
    {
        if (!IsGrounded || _isDamaged)
        {
            return;
        }

        Vector3 engineForce = Vector3.zero;

        float driveForce = _statsInstance.Acceleration;
        float boostTorque = _statsInstance.BoostAcceleration;
        float brakeForce = _statsInstance.Braking;
        Vector3 velocity = _rigidbody.velocity;

        float differenceTorque = 0;
        float motorTorque = 0;
        float brakeTorque = 0;

        // First branch for standing still or moving forward, second for rolling backwards.
        if (velocity.magnitude < 0.01f || Vector3.Dot(velocity, transform.forward) > 0)
        {
            // reverse is the brake share: 0.5 when coasting, 0 at full throttle, and brake input
            // pulls it toward 1; e.g. throttle 0 and brake 0 apply half the braking force.
            float reverse = Mathf.Lerp(0.5f, 0, _inputAcceleration);
            reverse = Mathf.Lerp(reverse, _inputBrake, _inputBrake);
            float maxSpeedTorque = driveForce;
            if (BoostActive)
            {
                maxSpeedTorque += boostTorque;
            }
            motorTorque = _inputAcceleration * maxSpeedTorque;
            brakeTorque = reverse * brakeForce;
            differenceTorque = motorTorque - brakeTorque;
        }
        else
        {
            // Rolling backwards, brake input drives in reverse and throttle feeds a positive brake
            // term against that motion; e.g. throttle 1, brake 0 gives forward 1 and the full
            // braking force.
            float forward = Mathf.Lerp(0.5f, 0, _inputBrake);
            forward = Mathf.Lerp(forward, _inputAcceleration, _inputAcceleration);
            motorTorque = -_inputBrake * driveForce;
            brakeTorque = forward * brakeForce;
            differenceTorque = motorTorque + brakeTorque;
        }
        engineForce = transform.forward * differenceTorque;

        // Air resistance
        float airT = 0;
        if (velocity.magnitude > 0)
        {
            // Speed as a fraction of the current top speed, which includes any boost.
            airT = velocity.magnitude / _topSpeed;
        }
        // Opposes motion with airT × (minAcc minus drag); with drag 0, top speed 20 and speed 10
        // this is 60.
        Vector3 airResistance = (-_rigidbody.velocity.normalized * airT * (minAcc - _rigidbody.drag));
        _rigidbody.AddForce(airResistance, ForceMode.Acceleration);

        // With equal limits the lerp is a constant 120, so with drag 0 push and resistance balance
        // where speed over top speed equals the throttle, e.g. half top speed at half throttle.
        float forceTotal = Mathf.Lerp(maxAcc, minAcc, airT);
        // This replaces the torque-based force above, so the SoltaniaPhysics push depends only on
        // throttle and airT; the torques are used only in RealPhysics mode.
        engineForce = transform.forward * forceTotal * _inputAcceleration;
        
        if (physicsMode == PhysicsMode.SoltaniaPhysics)
        {
            if (engineForcePosition == null)
            {
                // Without a force point the push acts at the centre of mass and adds no pitching
                // torque.
                _rigidbody.AddForce(engineForce, ForceMode.Acceleration);
            }
            else
            {
                _rigidbody.AddForceAtPosition(engineForce, engineForcePosition.position, ForceMode.Acceleration);
            }
        }
        else if (physicsMode == PhysicsMode.RealPhysics)
        {
            Debug.Log("motorTorque=" + motorTorque.ToString("N2") + " brakeTorque=" + brakeTorque.ToString("N2"));

            // Drives at most the first four wheel slots, with the torques scaled by the Rigidbody
            // mass.
            int minIndex = Mathf.Min(0, _setupInstance.wheelColliders.Length);
            int maxIndex = Mathf.Min(4, _setupInstance.wheelColliders.Length);
            for (int i = minIndex; i < maxIndex; i++)
            {
                WheelColliderSource wheelCollider = _setupInstance.wheelColliders[i];
                if (wheelCollider == null)
                {
                    continue;
                }

                wheelCollider.MotorTorque = motorTorque * _rigidbody.mass;
                wheelCollider.BrakeTorque = brakeTorque * _rigidbody.mass;
            }
        }
    }

    /// <summary>
    /// When airborne and upright, gradually rotate the vehicle to face its direction of travel.
    /// </summary>
    private void KeepUpright()
    {
        // Upright means the up axis has a positive world-up component, so a vehicle on its side or
        // roof is left alone.
        bool isUpright = Vector3.Dot(transform.up, Vector3.up) > 0;
        if (isUpright && _wheelsOnGround == 0)
        {
            // Uses _speed and _velocity from the end of the previous step; the slerp moves the
            // delta fraction of the remaining gap, e.g. 2% per 0.02 s step, toward the flat
            // direction of travel.
            if (_speed > 0.1f)
            {
                Vector3 forward = _velocity;
                forward.y = 0;
                forward.Normalize();
                var newRotation = Quaternion.LookRotation(forward, Vector3.up);
                _rotationTweak = Quaternion.Slerp(_rotationTweak, newRotation, Time.deltaTime);
            }
        }
    }

    /// <summary>
    /// Receive input from digital direction input.
    /// </summary>
    /// <param name="direction"></param>
    /// <param name="isDown"></param>
    public void OnDigitalInputHorizontal(InputDirection direction, bool isDown)
    {
        // Press and release each change the count, so holding left then pressing right gives -1 +
        // 1 = 0, and releasing left then gives 1.
        if (direction == InputDirection.Left)
        {
            inputDigitalSteering += isDown ? -1 : 1;
        }
        else if (direction == InputDirection.Right)
        {
            inputDigitalSteering += isDown ? 1 : -1;
        }
    }

    /// <summary>
    /// Switch into drift SteeringMode
    /// </summary>
    public void StartDrift()
    {
        SetSteeringMode(SteeringMode.Drift);
    }

    /// <summary>
    /// Switch out of drift SteeringMode, and reduce sideways velocity.
    /// </summary>
    public void CancelDrift()
    {
        // Does nothing unless currently drifting.
        if (IsDrifting)
        {
            SetSteeringMode(SteeringMode.Turn);
            // The whole speed, vertical part included, is redirected along the facing direction.
            _rigidbody.velocity = transform.forward * _rigidbody.velocity.magnitude;
        }
    }

    /// <summary>
    /// Set if the vehicle is damaged.
    /// </summary>
    /// <param name="isDamaged"></param>
    public void SetDamaged(bool isDamaged)
    {
        // Ignored while the component is disabled, and repeating the current state does nothing,
        // so the damage impulse happens once per change to damaged.
        if (!enabled)
        {
            return;
        }
        if (_isDamaged == isDamaged)
        {
            return;
        }
        _isDamaged = isDamaged;
        if (isDamaged)
        {
            // The push point is the bounds point nearest a random offset of up to 10 units along
            // each positive axis; the impulse is mass times force upward, giving an upward
            // velocity change of 8 to 14 units per second for any mass.
            Vector3 forcePosition = _rigidbody.ClosestPointOnBounds(transform.position + new Vector3(UnityEngine.Random.value * 10, UnityEngine.Random.value * 10, UnityEngine.Random.value * 10));
            float explosionForce = UnityEngine.Random.Range(_minExplosionForce, _maxExplosionForce);
            _rigidbody.AddForceAtPosition(Vector3.up * _rigidbody.mass * explosionForce, forcePosition, ForceMode.Impulse);
            // _isDamaged is already set, which is fine here because SetBoostActive blocks only
            // activation.
            SetBoostActive(false);
            SetSteeringMode(SteeringMode.None);
        }

        sigDamageChanged.Invoke(isDamaged);
        if (isDamaged && sigOnVehicleDamaged != null)
        {
            sigOnVehicleDamaged(this);
        }

        // The box collider swaps between the damaged and the normal physics material from the
        // setup's stats.
        PhysicMaterial material = null;
        if (isDamaged)
        {
            material = _setupInstance.Setup.vehicleStats.damagedMaterial;
        }
        else
        {
            material = _setupInstance.Setup.vehicleStats.vehicleMaterial;
        }
        _setupInstance.boxCollider.sharedMaterial = material;

        for (int i = 0; i < _setupInstance.wheelColliders.Length; i++)
        {
            WheelColliderSource wheelCollider = _setupInstance.wheelColliders[i];
            if (wheelCollider == null)
            {
                continue;
            }
            if (isDamaged)
            {
                // After damage each wheel stays enabled with even odds; a repair enables every
                // wheel.
                wheelCollider.enabled = (UnityEngine.Random.Range(0, 2) == 0);
            }
            else
            {
                wheelCollider.enabled = true;
            }
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        if (IsDrifting)
        {
            // Relative velocity plus own velocity; any impact where this exceeds 1 ends a drift.
            Vector3 forceVec = collision.relativeVelocity + _rigidbody.velocity;
            if (forceVec.magnitude > 1f)
            {
                CancelDrift();
            }
        }
        // Contacts without VehiclePhysics only take part in the drift check above.
        VehiclePhysics vehiclePhysics = collision.gameObject.GetComponent<VehiclePhysics>();
        if (vehiclePhysics != null)
        {
            _touchingVehicles.Add(vehiclePhysics);
        }
    }

    void OnCollisionExit(Collision collision)
    {
        VehiclePhysics vehiclePhysics = collision.gameObject.GetComponent<VehiclePhysics>();
        if (vehiclePhysics != null)
        {
            _touchingVehicles.Remove(vehiclePhysics);
        }
    }

    private void OnZeroHealth()
    {
        SetDamaged(true);
    }

    private void OnHealthChanged(float health, float maxHealth)
    {
        // Boost ends when a single health report drops by more than 1.5; e.g. 10 to 8 cancels it,
        // 10 to 9 does not.
        if (_boostActive && _lastHealth > health)
        {
            float healthLost = _lastHealth - health;
            if (healthLost > 1.5f)
            {
                SetBoostActive(false);
            }
        }

        _lastHealth = health;
    }

    private void OnVehicleSetupChanged(VehicleSetup vehicleSetup)
    {
        // Mass comes from the stats instance, not from the setup argument; while StatsInstance is
        // null the mass is left as it is.
        if (_rigidbody != null && _statsInstance != null && vehicleSetup != null)
        {
            _rigidbody.mass = _statsInstance.Mass;
        }
    }

    /// <summary>
    /// Only forwards to sigOpponentTakedown; nothing in this class calls it.
    /// </summary>
    public void OnOpponentTakedown(VehiclePhysics opponent)
    {
        if (sigOpponentTakedown != null)
        {
            sigOpponentTakedown(opponent);
        }
    }

    public void SetPosition(Vector3 position)
    {
        // Moves the transform directly, then resets the interpolation component, the same step
        // Reinit takes.
        transform.position = position;

        if (_fixedUpdateInterpolation != null)
        {
            _fixedUpdateInterpolation.Reinit();
        }
    }

    public void SetForward(Vector3 forward)
    {
        // Same pattern for facing: direct transform change followed by an interpolation reset.
        transform.forward = forward;

        if (_fixedUpdateInterpolation != null)
        {
            _fixedUpdateInterpolation.Reinit();
        }
    }
}
