/*
 * Adds boost to the vehicle's VehiclePhysics on the same object. Each frame of an active session,
 * outside the intro, it adds an ambient amount, plus more while the player is in the oncoming
 * lane, plus more scaled by how hard the vehicle is drifting. An opponent takedown reported by
 * VehiclePhysics adds a one-off amount. Every amount goes out through sigBoostCollected, which
 * InitProperties wires to IncrementBoostAmount.
 */
using UnityEngine;
using System;
using Stopwatch=System.Diagnostics.Stopwatch;

[RequireComponent( typeof(VehiclePhysics) )]
public class BoostCollector : MonoBehaviour
{
    public Action<float> sigBoostCollected;

    /// <summary>
    /// Ambient, oncoming and drift values are rates per second, multiplied by Time.deltaTime each
    /// frame; for example, 2 at 0.016 s adds 0.032. TakedownBoost is added whole, once per
    /// takedown.
    /// </summary>
    public float AmbientBoost;
    public float OncomingBoost;
    public float DriftBoost;
    public float TakedownBoost;

    private VehiclePhysics _vehiclePhysics;
    
    private void Start()
    {
        InitProperties();
    }
    
    private void InitProperties()
    {
        // Both subscriptions happen only on the call that first finds VehiclePhysics, so repeating
        // this from Update never subscribes twice.
        if(_vehiclePhysics == null)
        {
            _vehiclePhysics = GetComponent< VehiclePhysics >();
            if(_vehiclePhysics != null)
            {
                _vehiclePhysics.sigOpponentTakedown += OnOpponentTakedown;
                
                sigBoostCollected += _vehiclePhysics.IncrementBoostAmount;
            }
        }
    }
    
    private void Update()
    {
        if(GameManager.Instance.Session == SessionType.None) return;
        
        if(GameManager.Instance.IsSessionIntro) return; 
        
        InitProperties();
        
        if( _vehiclePhysics == null ) return;
        
        float timeDelta = Time.deltaTime;
        
        // Ambient
        CollectBoost(AmbientBoost * timeDelta);
        
        // Oncoming
        if(GameManager.Instance.PlayerProxy.InOncomingLane)
        {
            CollectBoost(OncomingBoost * timeDelta);
        }
        
        // Drift
        if(_vehiclePhysics.IsDrifting)
        {
            // Drift boost also scales with driftAmount, so a deeper drift earns more per second.
            CollectBoost(DriftBoost * _vehiclePhysics.driftAmount * timeDelta);
        }
    }
    
    private void OnOpponentTakedown(VehiclePhysics opponent)
    {
        InitProperties();
        
        if( _vehiclePhysics == null ) return;
        
        CollectBoost(TakedownBoost);
    }
    
    private void CollectBoost(float amount)
    {
        if(sigBoostCollected != null) sigBoostCollected(amount);
    }
}
