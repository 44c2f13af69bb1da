/*
 * Serializable UnityEvent with a VehicleSetup argument, so listeners can be wired in the
 * inspector.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class VehicleSetupEvent : UnityEvent<VehicleSetup> {}
