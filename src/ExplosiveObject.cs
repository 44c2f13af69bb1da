/*
 * Arms a physics prop when a rigidbody collides with it, then blows it up on a later impact. Once
 * armed, its emission flashes in Update. It explodes when hit by a different rigidbody, or by
 * anything once _timeTillExplosionOnImpact seconds have passed. The explosion pushes and damages
 * every active vehicle whose bounds lie within _explosionRadius. Update hides the mesh shortly
 * afterwards, and OnEnable restores the unexploded, unarmed and still state.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class ExplosiveObject : MonoBehaviour
{
    /// <summary>
    /// Damage dealt to each vehicle in range; it is not scaled by distance, because power stays at
    /// 1.
    /// </summary>
    [SerializeField] 
    private float _maxDamage = 10f;

    private Collider _collider;
    private Rigidbody _rigidbody;
    private MeshRenderer _meshRenderer;
    private MaterialPropertyBlock _matPropBlock;

    [SerializeField]
    private ParticleEffect _particleEffect;

    [SerializeField]
    private float _explosionForce;

    [SerializeField] 
    private float _explosionRadius;

    [SerializeField] 
    private Color _triggeredColor = Color.red;

    [SerializeField] 
    private float _triggeredFlashSpeed = 10.0f;
    
    [SerializeField] 
    private float _timeTillExplosionOnImpact = 1.0f;

    /// <summary>
    /// Rigidbody that armed the object. A later hit from it explodes the object only after the
    /// delay, and Explode uses it to credit player takedowns.
    /// </summary>
    private Rigidbody _triggerRigidbody;

    private bool _exploded;
    /// <summary>
    /// Seconds left before the mesh is hidden after an explosion; Explode sets it to 0.2.
    /// </summary>
    private float _meshTimer;

    
    [SerializeField] 
    private float _timeSinceTriggered;

    [SerializeField] 
    private bool _triggered;

    private void OnEnable()
    {
        InitProperties();

        if (_meshRenderer != null)
        {
            _meshRenderer.enabled = true;
        }

        _exploded = false;

        _meshTimer = 0.0f;

        _triggerRigidbody = null;

        _triggered = false;

        _timeSinceTriggered = 0.0f;

        if (_rigidbody != null)
        {
            _rigidbody.velocity = Vector3.zero;
            _rigidbody.angularVelocity = Vector3.zero;
        }
    }

    private void Update()
    {
        if (_triggered)
        {
            _timeSinceTriggered += Time.deltaTime;
        }

        if(_matPropBlock != null)
        {
            // Fully transparent black, so an unarmed object has no emission.
            Color col = new Color(0.0f, 0.0f, 0.0f, 0.0f);

            if (_triggered)
            {
                col = _triggeredColor;
                // Alpha swings between 0 and 1 on a sine wave; at a flash speed of 10 one cycle
                // takes about 0.63 s.
                col.a = Mathf.Sin(Time.time * _triggeredFlashSpeed) * 0.5f + 0.5f;
            }

            // A property block changes this renderer only, leaving the shared material alone.
            _matPropBlock.SetColor("_EmissiveColor", col);

            if(_meshRenderer != null)
            {
                _meshRenderer.SetPropertyBlock(_matPropBlock);
            }
        }


        // The countdown runs only after an explosion, and the renderer is turned off the frame the
        // timer reaches zero.
        if (_exploded && _meshTimer > 0.0f)
        {
            _meshTimer -= Time.deltaTime;

            if(_meshTimer <= 0.0f && _meshRenderer != null)
            {
                _meshRenderer.enabled = false;
            }
        }
    }

    private void InitProperties()
    {
        if (_collider == null)
        {
            _collider = GetComponent<Collider>();
        }
        
        if (_rigidbody == null)
        {
            _rigidbody = GetComponent<Rigidbody>();
        }

        if (_meshRenderer == null)
        {
            _meshRenderer = GetComponent<MeshRenderer>();
        }

        if(_matPropBlock == null)
        {
            _matPropBlock = new MaterialPropertyBlock();
        }
    }

    private void Explode()
    {
        InitProperties();

        _exploded = true;

        if (_particleEffect != null)
        {
            Vector3 explodePosition = transform.position;

            if (_collider != null)
            {
                // The blast centre is the middle of the collider bounds, which can differ from the
                // transform's pivot.
                explodePosition = _collider.bounds.center;
            }
            
            ParticleEffectsManager.Instance.PlayEffect(_particleEffect, transform, explodePosition, transform.forward);
            
            var vehiclePhysics = VehicleManager.Instance.ActivePhysics;
            for (int i = 0; i < vehiclePhysics.Count; ++i)
            {
                VehiclePhysics vehicle = vehiclePhysics[i];

                Rigidbody vehicleRigidbody = vehicle.Rigidbody;
                // Distance is measured to the nearest point on the vehicle's bounds, not its
                // centre. A large vehicle whose edge is 3 units away is hit by a 5-unit radius
                // even if its centre is 8 away.
                Vector3 closetPointOnVehicle = vehicleRigidbody.ClosestPointOnBounds(explodePosition);

                Vector3 dir = closetPointOnVehicle - explodePosition;
                float distance = dir.magnitude;

                // Check if the vehicle is within the blast radius
                if(distance < _explosionRadius)
                {
                    float power = 1.0f;

                    // apply force
                    vehicleRigidbody.AddForceAtPosition(dir.normalized * power * _explosionForce, closetPointOnVehicle);

                    VehicleDamage damage = vehicle.GetComponent<VehicleDamage>();
                    if (damage != null)
                    {
                        Debug.Log("HIT VEHICLE power=" + power + " distance ="+distance);
                        // TakeDamage returning true counts as a takedown; it is credited to the
                        // stat only when the arming rigidbody belongs to a Player.
                        if (damage.TakeDamage(_maxDamage*power))
                        {
                            Debug.Log("EXPLODED!");
                            if(_triggerRigidbody.GetComponent<Player>() != null)
                            {
                                StatsManager.UpdateStat("STAT_EXPLOSIVE_OBJECT_TAKEDOWNS", 1.0f);
                            }
                        }
                        else
                        {
                            Debug.Log("NOT EXPLODED :(");
                        }
                    }
                }
            }
        }

        // The mesh stays visible for 0.2 s more, then Update hides it.
        _meshTimer = 0.2f;
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (_exploded) return;

        if (_triggered)
        {
            // If the collision is not with the same thing
            // OR if it has been triggered for a while
            // -> explode
            if((collision.rigidbody != null 
                && collision.rigidbody != _triggerRigidbody) 
                || _timeSinceTriggered >= _timeTillExplosionOnImpact)
            {
                Explode();
                return;
            }
        }

        if (collision.rigidbody != null)
        {
            _triggered = true;
            _timeSinceTriggered = 0.0f;

            _triggerRigidbody = collision.rigidbody;
            
            InitProperties();
            // The impact's relative velocity is applied as an impulse, which sends the object
            // flying off the hit.
            if(_rigidbody != null) _rigidbody.AddForce(collision.relativeVelocity, ForceMode.Impulse);
        }


    }
}
