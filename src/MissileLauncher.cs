/*
 * Fires missiles from a vehicle once its cooldown has run out. A session must be running, outside
 * the intro, for the cooldown to count down, and the owner must not be damaged to launch. Each
 * launch collects racers far enough ahead that no live missile from this launcher is chasing yet,
 * nearest first. Missile i chases target i, and any extra missiles fly untargeted. _activeTargets
 * records each chase until that missile reports its explosion. Cooldown changes are sent as a 0–1
 * fraction through sigCooldownChanged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MissileLauncher : MonoBehaviour
{    
    /// <summary>
    /// Missiles fired per launch; any beyond the number of eligible targets get no target.
    /// </summary>
    public int missileCount = 1;

    private float _cooldownTimer;
    [SerializeField]
    private float _power;

    /// <summary>
    /// A racer found among the values is skipped when targets are picked, so this launcher sends at
    /// most one live missile after each racer.
    /// </summary>
    private Dictionary< Missile, VehicleProxy > _activeTargets = new Dictionary<Missile, VehicleProxy>(); //what is the missile targetting for...
    private VehiclePhysics _vehiclePhysics;

    public SFXPreset readySFX;
    public SFXPreset launchSFX;

    /// <summary>
    /// A racer must be more than this far ahead of the owner along the track to be targeted.
    /// </summary>
    public float targettingMinDistance = 10;

    public float cooldownDuration = 2.0f;

    public float CooldownTimer
    {
        get { return _cooldownTimer; }
        set { SetCooldownTimer(value); }
    }

    /// <summary>
    /// Passed to Missile.Init as the 0..1 factor that picks missile range and speed.
    /// </summary>
    public float Power
    {
        get { return _power; }
        set { _power = value; }
    }

    public Action<Missile> sigMissileLaunched;
    public Action<float> sigCooldownChanged;

    /// <summary>
    /// Starting at the full cooldown means no launch is possible right away.
    /// </summary>
    private void Start()
    {
        InitProperties();
        ResetTimer();
    }

    private List<VehicleProxy> _potentialTargets = new List<VehicleProxy>();

    private void InitProperties()
    {
        if (_vehiclePhysics == null)
        {
            _vehiclePhysics = GetComponent<VehiclePhysics>();
        }
    }

    public void ResetTimer()
    {
        SetCooldownTimer(cooldownDuration);
    }

    private void Update()
    {
        if(this.enabled == false) return;

        // The cooldown is frozen outside a session and during the intro.
        if(GameManager.Instance.Session == SessionType.None) return;
        if(GameManager.Instance.IsSessionIntro) return;

        if(_cooldownTimer > 0.0f)
        {
            SetCooldownTimer(_cooldownTimer - Time.deltaTime);
        }
    }

    /// <summary>
    /// Clamps to zero and reacts only to real changes. Example: with a duration of 2, a timer of
    /// 0.5 reports 1 − 0.25 = 0.75. A duration of 0 or less always reports 1.
    /// </summary>
    public void SetCooldownTimer(float value)
    {
        value = Mathf.Max(0.0f, value);

        if(_cooldownTimer != value)
        {
            _cooldownTimer = value;

            float cooldownPercent = 1f;
            if( cooldownDuration > 0 )
            {
                cooldownPercent = 1f - (_cooldownTimer / cooldownDuration);
            }

            // Because it is gated on a change and clamped, the ready sound plays once when the
            // timer first reaches zero.
            if( _cooldownTimer <= 0 && GameManager.Instance.Session != SessionType.None )
            {
                SFXManager.PlaySFX( readySFX );
            }

            if( sigCooldownChanged != null ) 
            {
                sigCooldownChanged( cooldownPercent );
            }            
        }
    }

    /// <summary>
    /// A launch restarts the full cooldown; calls made while cooling down or while damaged do
    /// nothing.
    /// </summary>
    public void TryLaunchMissiles()
    {
        if (_vehiclePhysics != null && _vehiclePhysics.IsDamaged)
            return;

        if (_cooldownTimer <= 0.0f)
        {
            LaunchMissiles();
            ResetTimer();
        }
    }

    private void LaunchMissiles()
    {
        List<VehicleProxy> vehicleProxies = VehicleManager.Instance.ActiveProxies;
        
        VehicleProxy ownerVehicle = GetComponentInChildren<VehicleProxy>();
        
        // The list is cleared and refilled on each launch.
        _potentialTargets.Clear();


        // Go through all the vehicles and pick the ones that can be taken out; this adds all the vehicles that are 
        // - not the same as this one
        // - racers
        // - not already targetted
        // - not damaged
        // - far enough ahead of it
        for (int i = 0; i < vehicleProxies.Count; ++i)
        {
            VehicleProxy proxy = vehicleProxies[i];
            if (proxy == ownerVehicle)
                continue;
            
            if(proxy.VehicleType != VehicleType.Racer)
                continue;
            
            if (_activeTargets.ContainsValue(proxy))
                continue;
            
            if (proxy.VehiclePhysics == null || proxy.VehiclePhysics.IsDamaged)
                continue;
            
            // Example: owner at track distance 500 with a minimum of 10 → only racers beyond 510
            // qualify.
            if (proxy.Distance <= ownerVehicle.Distance + targettingMinDistance)
                continue;
            
            // Add the current vehicle to the list of potential targets
            _potentialTargets.Add(proxy);
        }

        // Sorts all the potential targets in order of their distance along the track
        _potentialTargets.Sort(delegate(VehicleProxy vehicle1, VehicleProxy vehicle2)
            {
                float distOne = vehicle1.Distance;

                float distTwo = vehicle2.Distance;
                
                return distOne.CompareTo(distTwo);
            });

        for (int i = 0; i < missileCount; ++i)
        {
            Vector3 spawnPos = transform.position;
            // Spawns at the front face of the owner's collision bounds, lifted half its height.
            spawnPos += transform.forward * ownerVehicle.VehicleSetup.collisionBounds.extents.z;
            spawnPos += transform.up * ownerVehicle.VehicleSetup.collisionBounds.size.y * 0.5f;

            Missile missile = MissileManager.Instance.SpawnMissile(spawnPos, transform.rotation);
            // Reparenting keeps the world position and rotation just set.
            missile.transform.SetParent(transform.parent,true);
            
            Transform target = null;
            
            if (i < _potentialTargets.Count)
            {
                target = _potentialTargets[i].transform;
                _activeTargets[missile] = _potentialTargets[i];
            }

            // The owner's top speed is the base speed, so missiles outrun a vehicle at full speed.
            missile.Init(this, target, _power, ownerVehicle.StatsInstance.TopSpeed);
            missile.sigMissileExploded += OnMissileExploded;

            if (sigMissileLaunched != null) sigMissileLaunched(missile);
        }

        SFXManager.PlaySFX(launchSFX);
    }


    /// <summary>
    /// Only missiles that had a target are in the map. The handler is removed for every missile, so
    /// a pooled missile is not subscribed twice when reused.
    /// </summary>
    private void OnMissileExploded(Missile missile)
    {
        missile.sigMissileExploded -= OnMissileExploded;
        if(_activeTargets.ContainsKey(missile))
        {
            _activeTargets.Remove(missile);
        }
    }
}
