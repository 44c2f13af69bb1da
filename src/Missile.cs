/*
 * Flies a pooled missile along its forward direction in FixedUpdate, steering it toward an
 * optional target. It explodes when it has travelled its range, touches another vehicle or touches
 * a solid non-missile collider. Init must run after spawning: it sets the launcher, target, range,
 * speed and trail effect. Explode pushes what was hit, plays effects, fires sigMissileExploded and
 * returns the missile to MissileManager's pool. The world's current trail and explosion effects
 * are picked up on each enable and whenever the world changes.
 */
using System;
using UnityEngine;

public class Missile : MonoBehaviour
{
    [SerializeField]
    private float _minRange = 100;

    [SerializeField]
    private float _maxRange = 300;

    /// <summary>
    /// Largest turn toward the target per physics step, in radians, passed to
    /// Vector3.RotateTowards.
    /// </summary>
    [SerializeField]
    private float _maxRadians = 0.1f;

    [SerializeField]
    private float _maxMagnitude = 0.1f;

    public float _minSpeed = 10;
    public float _maxSpeed = 50;

    /// <summary>
    /// Height added to the target's position, so the missile aims above its pivot.
    /// </summary>
    public float yOffset = 0.5f;

    public float explosionForce = 100;

    public ParticleEffect trailPartices;

    public ParticleEffect explosionParticles;

    private float _startSpeed;
    private float _speed;
    private float _range;
    private float _distance;

    private Rigidbody _rigidbody;

    private MissileLauncher _launcher;
    private Transform _target;

    private GameObject _trailGameObject;

    public Action<Missile> sigMissileExploded;

    private void OnEnable()
    {
        InitProperties();

        WorldManager.sigWorldChanged += OnWorldChanged;
        OnWorldChanged(WorldManager.Instance.ActiveWorld);
    }

    private void OnDisable()
    {
        WorldManager.sigWorldChanged -= OnWorldChanged;
    }
    
    private void InitProperties()
    {
        _rigidbody = GetComponent<Rigidbody>();
    }

    private void FixedUpdate()
    {
        if (_rigidbody == false) return;

        Vector3 dir = transform.forward;

        if (_target != null)
        {
            Vector3 targetPos = _target.position;
            targetPos.y += yOffset;
            Vector3 targetDir = (targetPos - transform.position);
            targetDir.Normalize();

            // The missile turns from its forward direction by at most _maxRadians toward the
            // target. Only the rigidbody position moves; the transform is not rotated here.
            dir = Vector3.RotateTowards(dir, targetDir, _maxRadians, _maxMagnitude);
        }

        _rigidbody.position += dir * _speed * Time.deltaTime;

        // Distance travelled is tracked separately so range works even while the missile is
        // steering.
        _distance += _speed * Time.deltaTime;
        if (_distance > _range)
        {
            Explode(null); 
        }
    }

    /// <summary>
    /// Power picks a point between the min and max values. Mathf.Lerp clamps it to 0..1. Example:
    /// power 0.5 gives a range of 200 (between 100 and 300). With a start speed of 40 it gives a
    /// speed of 40 + 30 = 70.
    /// </summary>
    public void Init(MissileLauncher launcher, Transform target, float power, float startSpeed)
    {
        _launcher = launcher;
        _target = target;

        if (trailPartices != null)
        {
            _trailGameObject = ParticleEffectsManager.Instance.PlayEffect(trailPartices, transform, transform.position, transform.forward);
        }

        _range = Mathf.Lerp(_minRange, _maxRange, power);

        _startSpeed = startSpeed;
        _speed = startSpeed + Mathf.Lerp(_minSpeed, _maxSpeed, power);
        _distance = 0.0f;
    }

    private void OnTriggerEnter(Collider other)
    {
        VehicleDamage vehicle = other.gameObject.GetComponentInParent<VehicleDamage>();
        Missile missile = other.gameObject.GetComponent<Missile>();

        if(vehicle != null)
        {
            MissileLauncher launcher = other.gameObject.GetComponentInParent<MissileLauncher>();
            
            if(vehicle != null )
            {
                // Ignore hitting launcher
                if (launcher == null || launcher != _launcher)
                {
                    float damage = 100;
                    vehicle.TakeDamage(damage, _launcher.transform.GetComponent<VehiclePhysics>());
                    Explode(other.transform);
                }
            }
        }
        else if (missile == false && other.isTrigger == false)
        {
            Explode(other.transform);
        }
    }

    /// <summary>
    /// explodedTransform is null when the range runs out, so then nothing is pushed and the effects
    /// are not parented.
    /// </summary>
    private void Explode(Transform explodedTransform)
    {
        var parentTransform = explodedTransform;

        if (explodedTransform != null)
        {
            Rigidbody rigidbody = explodedTransform.GetComponentInParent<Rigidbody>();

            if (rigidbody != null)
            {
                // A straight-up impulse of explosionForce, applied at the missile's position,
                // lifts the hit body and may tip it.
                Vector3 force = new Vector3(0.0f, explosionForce, 0.0f);
                rigidbody.AddForceAtPosition(force, transform.position, ForceMode.Impulse);
            }
        }

        ParticleEffectsManager.Instance.PlayEffect(explosionParticles, parentTransform, transform.position, transform.forward);

        if(_trailGameObject != null)
        {
            // The trail is handed to the hit object and stopped, not destroyed, so it can fade out
            // after the missile goes back to the pool.
            _trailGameObject.transform.SetParent(parentTransform);
            ParticleEffectsManager.Instance.StopEffect(_trailGameObject);
        }

        // Fired before despawning, so MissileLauncher can free this missile's target while the
        // missile is still valid.
        if(sigMissileExploded != null) sigMissileExploded(this);

        MissileManager.Instance.DespawnMissile(this);
    }

    private void OnWorldChanged(World world)
    {
        trailPartices = world.MissileTrail;
        explosionParticles = world.MissileExplosion;
    }
}
