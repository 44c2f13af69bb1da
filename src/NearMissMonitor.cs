/*
 * Watches this vehicle's contacts with other vehicles to report near misses and battling. Entering
 * another vehicle's NearMissTrigger collider adds it to _nearVehicles. Hitting that vehicle
 * records the time in _touchedVehicles, and a hit while still inside its trigger signals a failed
 * near miss. Leaving the trigger with no recorded touch signals success, and the touch record is
 * then dropped. Battling fires on hits against undamaged racers, at most once per _battlingDelay
 * per vehicle.
 */
using UnityEngine;
using System.Collections.Generic;

public class NearMissMonitor : MonoBehaviour
{
  public float _battlingDelay = 0.2f;

  public System.Action sigBattling;
  public System.Action sigNearMissFailed;
  public System.Action sigNearMissSuccess;

  /// <summary>
  /// One entry per trigger entered, so a vehicle with several NearMissTrigger colliders appears
  /// once for each; each exit removes one.
  /// </summary>
  List<VehicleProxy> _nearVehicles = new List<VehicleProxy>();
  /// <summary>
  /// Time of the last counted touch per vehicle; presence alone marks a pass as failed for success
  /// purposes.
  /// </summary>
  Dictionary<VehicleProxy, float> _touchedVehicles = new Dictionary<VehicleProxy, float>();

  void OnVehicleDespawned(VehicleProxy vehicleProxy)
  {
    _touchedVehicles.Remove(vehicleProxy);
  }

  void OnCollisionEnter(Collision collision)
  {
    VehiclePhysics vehicle = collision.gameObject.GetComponent<VehiclePhysics>();

    if (vehicle != null)
    {
      VehicleProxy otherVehicleProxy = VehicleManager.Instance.GetVehicleProxy(vehicle);

      // Began touching an AI racer.
      if (otherVehicleProxy != null)
      {
        if (_nearVehicles.Contains(otherVehicleProxy))
        {
          // We're touching the vehicle before we left the original trigger.
          if (sigNearMissFailed != null)
          {
            sigNearMissFailed();
          }
        }

        // Fire battling signal only if we touch a vehicle once every few seconds, and not repeatedly contstantly.
        bool battling = _touchedVehicles.ContainsKey(otherVehicleProxy);

        // Example with delay 0.2: touched at 5.0, again at 5.1 is ignored and the time stays 5.0;
        // again at 5.3 counts and stores 5.3.
        if (!battling || Time.time - _touchedVehicles[otherVehicleProxy] > _battlingDelay)
        {
          if (!battling)
          {
            // Subscribed on the first touch so a despawned vehicle's record is removed.
            otherVehicleProxy.sigOnDespawned += OnVehicleDespawned;
          }

          _touchedVehicles[otherVehicleProxy] = Time.time;

          // Ignore Battling outside the track
          if (!vehicle.IsDamaged && otherVehicleProxy.VehicleType == VehicleType.Racer)            

          {
            if (sigBattling != null)
            {
              sigBattling();
            }
          }
        }
      }
    }
  }

  void OnTriggerEnter(Collider collider)
  {
    if (collider.tag != "NearMissTrigger")
    {
      return;
    }

    VehiclePhysics otherVehiclePhysics = collider.GetComponentInParent<VehiclePhysics>();

    if (otherVehiclePhysics != null)
    {
      VehicleProxy otherVehicleProxy = VehicleManager.Instance.GetVehicleProxy(otherVehiclePhysics);

      if (otherVehicleProxy != null)
      {
        _nearVehicles.Add(otherVehicleProxy);
      }
    }
  }

  void OnTriggerExit(Collider collider)
  {
    if (collider.tag != "NearMissTrigger")
    {
      return;
    }

    VehiclePhysics otherVehiclePhysics = collider.GetComponentInParent<VehiclePhysics>();

    if (otherVehiclePhysics != null)
    {
      VehicleProxy otherVehicleProxy = VehicleManager.Instance.GetVehicleProxy(otherVehiclePhysics);

      if (otherVehicleProxy != null)
      {
        _nearVehicles.Remove(otherVehicleProxy);

        // Success is judged only once the last overlapping trigger of that vehicle is left.
        if (!_nearVehicles.Contains(otherVehicleProxy))
        {
          // Not touching, but also not touched at all.
          if (!_touchedVehicles.ContainsKey(otherVehicleProxy))
          {
            if (sigNearMissSuccess != null)
            {
              sigNearMissSuccess();
            }
          }

          // Cleared so the next pass of the same vehicle is judged fresh.
          _touchedVehicles.Remove(otherVehicleProxy);
        }
      }
    }
  }
}
