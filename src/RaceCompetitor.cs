/*
 * Tracks one race entrant: its vehicle proxy, the physics and HUD found through that proxy, and a
 * race position shown on the HUD label. SetVehicle swaps the proxy subscription and copies the
 * proxy's XP values. Each physics change marks the record dirty and looks up the HUD again on the
 * new physics, and the next SetRacePosition then rewrites the label even if the position is
 * unchanged. ListOfRaceCompetitor is a serializable list of these records.
 */
using UnityEngine;
using System;
using System.Xml.Serialization;

[Serializable]
public class ListOfRaceCompetitor : ListOf<RaceCompetitor>
{
    public ListOfRaceCompetitor() : base() { }
    public ListOfRaceCompetitor(int capacity) : base(capacity) { }
}

[Serializable]
public class RaceCompetitor
{
    [SerializeField]
    private VehicleProxy _vehicleProxy;
    [SerializeField]
    private VehicleInfo _vehicleInfo;
    [SerializeField]
    private VehicleHUD _vehicleHUD;
    [SerializeField]
    private VehiclePhysics _vehiclePhysics;
    [SerializeField]
    private int _racePosition;
    [SerializeField]
    private float _difficulty;
    public float accelerationXP;
    public float topSpeedXP;
    public float strengthXP;
    public float handlingXP;
    [SerializeField]
    private bool _isDirty;

    public RaceCompetitor()
    {
    }

    public VehicleProxy VehicleProxy { get { return _vehicleProxy; } }
    public VehicleInfo VehicleInfo { get { return _vehicleInfo; } }
    public int RacePosition { get { return _racePosition; } set { SetRacePosition(value); } }
    public float Difficulty { get { return _difficulty; } set { _difficulty = value; } }

    /// <summary>
    /// Unsubscribes from the proxy and drops the vehicle references; leaves _vehicleInfo and the XP
    /// values as they were.
    /// </summary>
    public void Clear()
    {
        if (_vehicleProxy != null)
        {
            _vehicleProxy.sigVehiclePhysicsChanged -= OnVehiclePhysicsChanged;
        }
        _vehicleProxy = null;
        _vehiclePhysics = null;
        _vehicleHUD = null;
        // -1 is the no-position value; SetRacePosition shows an empty label for any negative
        // position.
        _racePosition = -1;
        _difficulty = 0f;
    }

    /// <summary>
    /// The HUD reference is dropped first so InitProperties fetches it from the new physics; if the
    /// new physics is null, the HUD stays null.
    /// </summary>
    private void Reset()
    {
        _vehicleHUD = null;
        InitProperties();
        if (_vehicleHUD != null && _vehicleHUD.racePositionLabel != null)
        {
            _vehicleHUD.racePositionLabel.Text = string.Empty;
        }
    }

    private void InitProperties()
    {
        // An existing HUD reference is kept, which is why Reset nulls it before calling this.
        if (_vehicleHUD == null && _vehiclePhysics != null)
        {
            _vehicleHUD = _vehiclePhysics.GetComponent<VehicleHUD>();
        }
    }


    public void OnVehiclePhysicsChanged(VehicleProxy vehicleProxy, VehiclePhysics vehiclePhysics)
    {
        // Without this flag, a new HUD would keep its old or blank label until the position number
        // itself changed.
        _isDirty = true;    // force label setting regardless of current racePosition
        _vehiclePhysics = vehiclePhysics;
        Reset();
    }

    public void SetRacePosition(int racePosition)
    {
        // Example: after a physics change with position 2 already stored, SetRacePosition(2) still
        // runs because the record is dirty.
        if (_isDirty || _racePosition != racePosition)
        {
            InitProperties();
            _racePosition = racePosition;
            if (_vehicleHUD != null && _vehicleHUD.racePositionLabel != null)
            {
                string text = string.Empty;
                if (_racePosition >= 0)
                {
                    text = StatsManager.Instance.FormatUnitValue("UNIT_RACE_POSITION_HASH", _racePosition); 
                }
                _vehicleHUD.racePositionLabel.Text = text;
            }
            // The dirty flag is cleared even when no HUD or label was found to write to.
            _isDirty = false;
        }
    }

    public void SetVehicle(VehicleProxy proxy, VehicleInfo vehicleInfo)
    {
        // The same proxy returns early, so a new vehicleInfo passed with it is not stored.
        if (_vehicleProxy == proxy)
            return;

        if (_vehicleProxy != null)
        {
            // Unsubscribing from the old proxy keeps its later physics changes from reaching this
            // record.
            _vehicleProxy.sigVehiclePhysicsChanged -= OnVehiclePhysicsChanged;
        }
        _vehicleInfo = vehicleInfo;
        _vehicleProxy = proxy;
        if (_vehicleProxy != null)
        {
            _vehicleProxy.sigVehiclePhysicsChanged += OnVehiclePhysicsChanged;
            // When the proxy already has physics, the handler runs now so the HUD is found without
            // waiting for the next signal.
            if (_vehicleProxy.VehiclePhysics != null)
            {
                OnVehiclePhysicsChanged(_vehicleProxy, _vehicleProxy.VehiclePhysics);
            }
            // The XP values are copied once here; when the proxy is null, they keep their earlier
            // values.
            accelerationXP = _vehicleProxy.StatsInstance.accelerationXP;
            topSpeedXP = _vehicleProxy.StatsInstance.topSpeedXP;
            strengthXP = _vehicleProxy.StatsInstance.strengthXP;
            handlingXP = _vehicleProxy.StatsInstance.handlingXP;
        }
    }
}
