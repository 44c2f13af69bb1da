/*
 * Builds a vehicle's colliders, wheels, brake-light trails and particle emitters from a
 * VehicleSetup asset and rebuilds them whenever a new setup is assigned. TryInit runs once, from
 * Start or from the first UpdateFromSetup, whichever comes first. It creates the four wheel
 * colliders, the front bumper and the drift signal hookups. UpdateFromSetup then sizes and places
 * those parts from the setup's bounds, wheel positions and stats. Drift particles are started and
 * stopped by the VehiclePhysics drift signals, and wheel particles are restarted whenever the
 * setup or the wheel effect changes.
 */
using System;
using UnityEngine;

public class VehicleSetupInstance : MonoBehaviour
{
    [SerializeField]
    private VehicleSetup _setup;
    public VehicleSetup Setup
    {
        // Listeners on sigSetupChanged run only after UpdateFromSetup has applied the new setup,
        // so they see the finished colliders and wheels.
        set
        {
            _setup = value;
            UpdateFromSetup();
            if (sigSetupChanged != null)
            {
                sigSetupChanged( _setup );
            }
        }
        get
        {
            return _setup;
        }
    }

    /// <summary>
    /// Fetched once in TryInit; if it is missing, only a warning is logged.
    /// </summary>
    private Rigidbody _rigidbody;

    // Components/GameObjects
    public MeshFilter meshFilter;
    public Transform centerOfMass;
    public BoxCollider boxCollider;
    public CapsuleCollider leftBumper;
    public CapsuleCollider rightBumper;
    public CapsuleCollider frontBumper;
    public BoxCollider nearMissTrigger;
    public TrailRenderer leftBrakeLightTrail;
    public TrailRenderer rightBrakeLightTrail;

    [SerializeField]
    private ParticleEffect _driftParticleEffect;
    /// <summary>
    /// The setter only stores the effect, so a change takes effect at the next OnDriftBegin and
    /// leaves effects already playing alone.
    /// </summary>
    public ParticleEffect DriftParticleEffect
    {
        set
        {
            _driftParticleEffect = value;
        }
        get
        {
            return _driftParticleEffect;
        }
    }
    
    public ParticleController driftParticleController;
    public Transform leftDriftEmitter;
    public Transform rightDriftEmitter;

    public System.Action<VehicleSetup> sigSetupChanged;

    [HideInInspector]
    public WheelColliderSource[] wheelColliders;

    [SerializeField]
    private ParticleController _wheelParticleController;

    [SerializeField]
    private ParticleEffect _wheelParticleEffect;
    public ParticleEffect WheelParticleEffect
    {
        // The setter goes through SetWheelParticleEffect, so assigning the same effect again does
        // not restart the particles.
        set
        {
            SetWheelParticleEffect( value );
        }
        get
        {
            return _wheelParticleEffect;
        }
    }

    // Private data overriden from the setup
    [SerializeField]
    private VehicleRenderer _vehicleRenderer;

    // particles
    private GameObject _leftWheelDriftParticles;
    private GameObject _rightWheelDriftParticles;

    void Start()
    {
        TryInit();
    }

    /// <summary>
    /// Guards TryInit so the wheels, the front bumper and the signal subscriptions are created only
    /// once, even though both Start and UpdateFromSetup call it.
    /// </summary>
    private bool _isInitialised;

    void TryInit()
    {
        if( _isInitialised ) return;

        _rigidbody = GetComponent< Rigidbody >();
        if( _rigidbody == null )
        {
            Debug.LogWarning( "VehicleSetup - unable to find RigidBody" );
        }

        // initialise the wheel colliders 
        CreateWheelColliders();

        // be sure that we hook up the drift particle stuff /before/ calling UpdateFromSetup
        var physics = GetComponent< VehiclePhysics >();
        // Drift handling is wired up only when both the VehiclePhysics component and
        // driftParticleController exist; sigDriftActive feeds its value straight into the
        // controller's emission rate.
        if( ( physics != null ) && ( driftParticleController != null ) )
        {
            physics.sigDriftBegin += OnDriftBegin;
            physics.sigDriftEnd += OnDriftEnd;
            physics.sigDriftActive += driftParticleController.SetEmissionRate;
        }

        // This replaces any renderer assigned in the inspector with the one on the mesh's
        // GameObject.
        if( meshFilter != null )
        {
            _vehicleRenderer = meshFilter.GetComponent< VehicleRenderer >();
        }

        // The front bumper is created only when a left bumper exists, and it replaces any
        // frontBumper set in the inspector. It copies the left bumper's physic material so all the
        // bumpers respond to collisions the same way.
        if( leftBumper != null )
        {
            var go = new GameObject();
            go.name = "Front Bumper";
            go.transform.SetParent( transform );
            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;
            go.transform.localScale = Vector3.one;

            frontBumper = go.AddComponent< CapsuleCollider >();
            frontBumper.sharedMaterial = leftBumper.sharedMaterial;
        }

        _isInitialised = true;
    }

    void CreateWheelColliders()
    {
        // Always four colliders; UpdateFromSetup and the wheel loop rely on this fixed count and
        // fill in their positions later.
        wheelColliders = new WheelColliderSource[ 4 ];

        var wheelsGO = new GameObject( "Wheels" );
        wheelsGO.transform.SetParent( transform );
        wheelsGO.transform.localPosition = Vector3.zero;
        wheelsGO.transform.localRotation = Quaternion.identity;
        wheelsGO.transform.localScale = Vector3.one;

        for( int i = 0; i < 4; ++i )
        {
            var wheelGO = new GameObject( "Wheel" );
            wheelGO.transform.SetParent( wheelsGO.transform, true );

            var wheelCollider = wheelGO.AddComponent< WheelColliderSource >();
            // A single-bit mask, so the wheels detect only the layer named Ground.
            wheelCollider.groundLayerMask = 1 << LayerMask.NameToLayer( "Ground" );

            wheelColliders[ i ] = wheelCollider;
        }
    }

    public void UpdateFromSetup()
    {
        // Calling TryInit here lets the Setup setter work before Start has run, because the wheel
        // colliders must exist before the loop below reads them.
        TryInit();

        if( _setup != null )
        {
            if( meshFilter != null )
            {
                meshFilter.sharedMesh = _setup.Mesh;
            }

            if( _vehicleRenderer != null )
            {
                _vehicleRenderer.MeshLODGroup = _setup.meshLODGroup;
            }

            // truck the bounds out a little bit as these will be the edges of the colliders not the centre curves 
            float sides = 0.15f;
            // Bounds is a struct, so the changes below act on a local copy and leave the asset's
            // collisionBounds untouched.
            Bounds collisionBounds = _setup.collisionBounds;
            collisionBounds.size += _setup.collisionSizeFudge;

            // nearmiss trigger is big box ahead of the vehicle 
            if( nearMissTrigger != null )
            {
                // The trigger has the same centre as the bounds, so its width grows by 4 in total,
                // 2 on each side. For example, fudged bounds of size (2, 1.5, 4) give a trigger of
                // size (6, 1.5, 4).
                const float TRIGGER_LENGTH = 4.0f;
                nearMissTrigger.center = collisionBounds.center;
                Vector3 size = collisionBounds.size;
                size.x += TRIGGER_LENGTH;
                nearMissTrigger.size = size;
            }

            // The x size shrinks by one capsule radius. With a width of 2, each side bumper is
            // centred at ±0.925, so its outer surface sits at ±1.075, 0.075 outside the fudged
            // bounds.
            collisionBounds.size -= new Vector3( sides, 0.0f, 0.0f );

            Vector3 min = collisionBounds.min;
            min.y += _setup.wheelRadius * 0.25f;
            // Setting min keeps max fixed, so raising the floor by a quarter of the wheel radius
            // also shrinks the height and lifts the centre.
            collisionBounds.min = min;
            // The side bumpers sit halfway between one radius above the floor and the centre. For
            // example, min.y 0.2 and centre.y 0.7 give y = (0.35 + 0.7) / 2 = 0.525.
            float y = Mathf.Lerp( collisionBounds.min.y + sides, collisionBounds.center.y, 0.5f );

            if( leftBumper != null )
            {
                leftBumper.center = new Vector3( -collisionBounds.extents.x, y, collisionBounds.center.z );
                leftBumper.height = collisionBounds.size.z;
                // Direction 2 lays the capsule along the z axis, so the bumper runs the full
                // length of the vehicle.
                leftBumper.direction = 2;
                leftBumper.radius = sides;
            }

            if( rightBumper != null )
            {
                rightBumper.center = new Vector3( collisionBounds.extents.x, y, collisionBounds.center.z );
                rightBumper.height = collisionBounds.size.z;
                rightBumper.direction = 2;
                rightBumper.radius = sides;
            }

            if( frontBumper != null )
            {
                frontBumper.center = new Vector3( 0.0f, collisionBounds.min.y, collisionBounds.max.z );
                // Direction 0 lays the capsule along x, spanning the front face at floor height
                // with half the side radius (0.075).
                frontBumper.direction = 0;
                frontBumper.height = collisionBounds.size.x;
                frontBumper.radius = sides * 0.5f;
            }

            // set up the brake lights 
            var brakeLightBounds = _setup.brakeLightBounds;

            if( leftBrakeLightTrail != null )
            {
                // Both trails sit at min.z, the rear face of the brake-light bounds; the left one
                // uses min.x and the right one uses max.x.
                leftBrakeLightTrail.transform.localPosition = new Vector3( brakeLightBounds.min.x, brakeLightBounds.center.y, brakeLightBounds.min.z );
            }

            if( rightBrakeLightTrail != null )
            {
                rightBrakeLightTrail.transform.localPosition = new Vector3( brakeLightBounds.max.x, brakeLightBounds.center.y, brakeLightBounds.min.z );
            }

            if( boxCollider != null )
            {
                // The box collider gets the narrowed, raised bounds, not the wider near-miss box.
                boxCollider.center = collisionBounds.center;
                boxCollider.size = collisionBounds.size;
            }

            for( int i = 0; i < 4; ++i )
            {
                if( wheelColliders[i] == null )
                {
                    continue;
                }

                // The suspension distance uses the asset's unfudged bounds centre. This loop needs
                // wheelPositions to hold at least four entries.
                float suspensionDistance = _setup.collisionBounds.center.y - _setup.wheelPositions[ i ].y;
                wheelColliders[ i ].SuspensionDistance = suspensionDistance * 2;

                // offset for the bounds of the collider and stretched out height)
                Vector3 pos = _setup.wheelPositions[ i ];
                // The wheel is moved up to the collider centre height, and the suspension distance
                // is doubled. For example, centre.y 0.8 and wheel y 0.3 give a distance of 0.5, a
                // SuspensionDistance of 1.0 and a wheel local y of 0.8.
                pos.y += suspensionDistance;

                wheelColliders[ i ].transform.localPosition = pos;
                wheelColliders[ i ].WheelRadius = _setup.wheelRadius;

                wheelColliders[ i ].SuspensionSpring.Spring = _setup.vehicleStats.SuspensionSpring;
                wheelColliders[ i ].SuspensionSpring.Damper = _setup.vehicleStats.SuspensionDamper;
                wheelColliders[ i ].SuspensionSpring.TargetPosition = 0.5f;
            }

            SetupDriftEmitter( VehicleSetup.Wheel.BackLeft );
            SetupDriftEmitter( VehicleSetup.Wheel.BackRight );

            // This runs last, so particles restart at the new wheel positions.
            SetupWheelParticles();
        }
    }

    void SetWheelParticleEffect( ParticleEffect particleEffect )
    {
        if( _wheelParticleEffect != particleEffect )
        {
            _wheelParticleEffect = particleEffect;
            SetupWheelParticles();
        }
    }

    /// <summary>
    /// Without a controller nothing happens. Otherwise all effects are stopped, and new ones play
    /// only when both an effect and a setup are present, one at each wheel's ground contact point.
    /// </summary>
    void SetupWheelParticles()
    {
        if( _wheelParticleController == null )
            return;

        // stop all and enable
        _wheelParticleController.StopAllEffects();
        _wheelParticleController.SetEmissionRate( 1.0f );

        if( _wheelParticleEffect != null && _setup != null )
        {
            for( int i = 0; i < _setup.wheelPositions.Length; ++i )
            {
                Vector3 wheelPos = _setup.wheelPositions[ i ];
                wheelPos.y -= Setup.wheelRadius;
                _wheelParticleController.PlayEffect( _wheelParticleEffect, wheelPos, Vector3.up, true );
            }
        }
    }

    /// <summary>
    /// The wheel enum value is used as the index into wheelPositions. Only BackLeft and BackRight
    /// move an emitter; any other wheel does nothing.
    /// </summary>
    void SetupDriftEmitter( VehicleSetup.Wheel wheel )
    {
        // drift emitter position 
        Vector3 emitterPos = _setup.wheelPositions[ (int)wheel ];

        // origin in centre of tyre at ground level
        emitterPos.y -= _setup.wheelRadius;
        // The emitter is lowered by the wheel radius to ground level and moved back by half a
        // radius along z.
        emitterPos.z -= _setup.wheelRadius * 0.5f;

        if( wheel == VehicleSetup.Wheel.BackLeft )
        {
            if( leftDriftEmitter != null )
            {
                leftDriftEmitter.localPosition = emitterPos;
            }
        }
        else if( wheel == VehicleSetup.Wheel.BackRight )
        {
            if( rightDriftEmitter != null )
            {
                rightDriftEmitter.localPosition = emitterPos;
            }
        }
    }

    /// <summary>
    /// This needs a non-null _setup. The returned particle objects are kept so that OnDriftEnd can
    /// stop exactly these two effects.
    /// </summary>
    void OnDriftBegin()
    {
        Vector3 wheelPos = _setup.wheelPositions[ (int)VehicleSetup.Wheel.BackLeft ];
        wheelPos.y -= Setup.wheelRadius;
        _leftWheelDriftParticles = driftParticleController.PlayEffect( _driftParticleEffect, wheelPos, Vector3.forward, true );
        wheelPos = _setup.wheelPositions[ (int)VehicleSetup.Wheel.BackRight ];
        wheelPos.y -= Setup.wheelRadius;
        _rightWheelDriftParticles = driftParticleController.PlayEffect( _driftParticleEffect, wheelPos, Vector3.forward, true );
    }

    void OnDriftEnd()
    {
        driftParticleController.StopEffect( _leftWheelDriftParticles );
        driftParticleController.StopEffect( _rightWheelDriftParticles );
    }
}
