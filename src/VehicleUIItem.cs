/*
 * One entry in a vehicle scroll list that shows a VehicleInfo: its localized title and
 * description, cost, four stat bars with their maximum-upgrade counterparts, the vehicle mesh, the
 * locked, purchased and maximised widgets, and unlock progress. SetVehicle moves the item's
 * subscriptions to the new VehicleInfo's purchase, maximise, takedown and unlock signals, and each
 * of those signals reruns Refresh, as does a language change. Selection follows the
 * "VEHICLE_SELECT" transient string. The item whose id matches it marks itself selected and
 * publishes its stats as transients for comparison.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class VehicleUIItem : ScrollListItem
{

    public TypogenicText titleLabel;
    public TypogenicText descLabel;
    public TypogenicText costLabel;
    public Slider speedStat;
    public Slider accelerationStat;
    public Slider handlingStat;
    public Slider strengthStat;
    public Slider speedMaxStat;
    public Slider accelerationMaxStat;
    public Slider handlingMaxStat;
    public Slider strengthMaxStat;
    public MeshFilter meshFilter;

    [SerializeField] private TypogenicText _vehicleNumber;
    [SerializeField] private GameObject _lockedObject;
    [SerializeField] private GameObject _selectedObject;
    [SerializeField] private GameObject _notPurchasedObject;
    [SerializeField] private TypogenicText _unlockCriteria;
    public GameObject maximisedWidget;

    [SerializeField] private Color _baseStatColor;
    [SerializeField] private Color _maximumStatColor;
    [SerializeField] private Color _maximisedStatColor;

    /// <summary>
    /// Stays null until SetVehicle; until then Refresh does nothing and the item never counts as
    /// selected.
    /// </summary>
    private VehicleInfo _vehicleInfo = null;
    public VehicleInfo VehicleInfo { get { return _vehicleInfo; } }
    public VehicleSetup VehicleSetup { get { return _vehicleInfo.VehicleSetup; } }

    private MeshRenderer _meshRenderer;
    private MaterialPropertyBlock _matPropBlock;
    /// <summary>
    /// Cleared on disable so that the OnEnable check sees a change and redraws the selected
    /// widgets.
    /// </summary>
    private bool _isSelected = false;

    void OnEnable()
    {
        Transient.AddChangedSignal("VEHICLE_SELECT", OnVehicleSelected);
        // Applies the current transient value immediately instead of waiting for it to change.
        OnVehicleSelected("VEHICLE_SELECT");
        LocalizationManager.sigLanguageChanged += OnLanguageChanged;
    }

    void OnDisable()
    {
        Transient.RemoveChangedSignal("VEHICLE_SELECT", OnVehicleSelected);
        LocalizationManager.sigLanguageChanged -= OnLanguageChanged;
        _isSelected = false;
    }

    void OnLanguageChanged()
    {
        Refresh();
    }

    private void InitProperties()
    {
        // Created on the first Refresh and reused afterwards.
        if(_matPropBlock == null)
        {
            _matPropBlock = new MaterialPropertyBlock();
        }

        if(_meshRenderer == null)
        {
            // Expects meshFilter to be assigned and the MeshRenderer to sit on the same object.
            _meshRenderer = meshFilter.GetComponent<MeshRenderer>();
        }
    }

    public void SetVehicle(VehicleInfo vehicleInfo)
    {
        // Passing the same info again changes nothing, so subscriptions are never doubled.
        if (_vehicleInfo == vehicleInfo)
        {
            return;
        }

        // Unsubscribes from the previous vehicle so that a reused item stops refreshing for it.
        if (_vehicleInfo != null)
        {
            _vehicleInfo.sigMaximised -= OnMaximised;
            _vehicleInfo.sigPurchased -= OnPurchased;
            _vehicleInfo.sigTakedown -= OnTakedown;
            _vehicleInfo.sigUnlocked -= OnUnlocked;
        }

        gameObject.name = vehicleInfo.Id;
        _vehicleInfo = vehicleInfo;

        if (_vehicleInfo != null)
        {
            _vehicleInfo.sigMaximised += OnMaximised;
            _vehicleInfo.sigPurchased += OnPurchased;
            _vehicleInfo.sigTakedown += OnTakedown;
            _vehicleInfo.sigUnlocked += OnUnlocked;
        }
        
        Refresh();
    }

    private void Refresh()
    {
        if (_vehicleInfo == null)
        {
            return;
        }

        string vehicleId = _vehicleInfo.Id;
        InitProperties();

        var vehicleManager = VehicleManager.Instance;
        int cost = _vehicleInfo.Cost;
        bool isPurchased = _vehicleInfo.IsPurchased;
        bool isLocked = _vehicleInfo.IsLocked;
        bool isMaximised = _vehicleInfo.IsMaximised;

        if (titleLabel != null)
        {
            titleLabel.Text = vehicleManager.GetVehicleTitleId(vehicleId);
        }

        if (descLabel != null)
        {
            descLabel.Text = vehicleManager.GetVehicleDescId(vehicleId);
        }

        if (costLabel != null)
        {
            costLabel.Text = StatsManager.Instance.FormatUnitValue("UNIT_CASH", cost);
            // Cost shows only for a vehicle that is unlocked but not yet bought.
            costLabel.gameObject.SetActive(!isLocked && !isPurchased);
        }

        var speed = vehicleManager.GetVehicleStat(vehicleId, VehicleStatType.Speed);
        var acceleration = vehicleManager.GetVehicleStat(vehicleId, VehicleStatType.Acceleration);
        var handling = vehicleManager.GetVehicleStat(vehicleId, VehicleStatType.Handling);
        var strength = vehicleManager.GetVehicleStat(vehicleId, VehicleStatType.Strength);
        // The bump is added to each base stat to get that stat's maximum-upgrade value.
        var maxBump = vehicleManager.GetVehicleMaxBump(vehicleId);
        UpdateStat(speedStat, speedMaxStat, speed, maxBump, isMaximised);
        UpdateStat(accelerationStat, accelerationMaxStat, acceleration, maxBump, isMaximised);
        UpdateStat(handlingStat, handlingMaxStat, handling, maxBump, isMaximised);
        UpdateStat(strengthStat, strengthMaxStat, strength, maxBump, isMaximised);

        if (meshFilter != null)
        {
            meshFilter.sharedMesh = _vehicleInfo.VehicleSetup.Mesh;
        }

        if (_notPurchasedObject != null)
        {
            _notPurchasedObject.SetActive(!isPurchased);
        }

        if(_unlockCriteria != null && isLocked)
        {
            // With TakedownsToUnlock 10 and Takedowns 4, this gives 6 remaining, which is
            // formatted and inserted into the localized label; an unlocked vehicle keeps its
            // previous text.
            int takedownsRemaining = _vehicleInfo.TakedownsToUnlock - _vehicleInfo.Takedowns;
            string takedownsRemainingFormatted = StatsManager.Instance.FormatUnitValue("UNIT_RACE_TAKEDOWN", takedownsRemaining);
            _unlockCriteria.Text = LocalizationManager.LocalizeFormat("TAKEDOWN_UNLOCK_CRITERIA_LABEL", takedownsRemainingFormatted);
        }

        if (_lockedObject != null)
        {
            _lockedObject.gameObject.SetActive(isLocked);
        }
        if(maximisedWidget != null)
        {
            maximisedWidget.SetActive(isMaximised);
        }

        // Change transparency if not purchased
        if(_meshRenderer != null)
        {
            _meshRenderer.GetPropertyBlock(_matPropBlock);
            // Purchased vehicles get alpha 0 and unpurchased ones 0.5, written into the _Tint
            // alpha.
            float alpha = 0f;
            if(!isPurchased)
            {
                alpha = 0.5f;
            }

            // Keeps the RGB already held in the block and replaces only the alpha.
            var col = _matPropBlock.GetVector("_Tint");
            _matPropBlock.SetColor("_Tint", new Color(col.x, col.y, col.z, alpha));
            _meshRenderer.SetPropertyBlock(_matPropBlock);
        }

        if (_vehicleNumber != null)
        {
            // The number is shown only when the parent is a VehicleUIList. Index is zero-based, so
            // Index 2 of 12 vehicles reads "3 / 12", counted over VehicleManager's full list
            // rather than the filtered one.
            var parent = _parentList as VehicleUIList;
            if (parent)
            {
                _vehicleNumber.Text = string.Empty + (_vehicleInfo.Index + 1) + " / " + VehicleManager.Instance.VehicleInfos.Count;
            }
        }

        UpdateSelectedWidgets();
    }

    /// <summary>
    /// Sets the base bar to the stat and the max bar to the stat plus the bump, for example 0.6 and
    /// 0.2 give 0.8. The max bar's colour shows whether the vehicle is already maximised.
    /// </summary>
    void UpdateStat(Slider baseSlider, Slider maxSlider, float baseValue, float maxBump, bool isMaximised)
    {
        if (baseSlider != null)
        {
            baseSlider.value = baseValue;
            baseSlider.fillRect.GetComponent<Graphic>().color = _baseStatColor;
        }
        if (maxSlider != null)
        {
            maxSlider.value = baseValue + maxBump;
            maxSlider.fillRect.GetComponent<Graphic>().color = isMaximised ? _maximisedStatColor : _maximumStatColor;
        }
    }

    void SetSelected(bool isSelected)
    {
        // Redraws only when the state actually changes.
        if (_isSelected != isSelected)
        {
            _isSelected = isSelected;
            UpdateSelectedWidgets();
        }
    }

    void OnVehicleSelected(string transientId)
    {
        // Compares the stored id with this item's id; an item with no vehicle is always
        // unselected.
        string val = Transient.GetString(transientId, string.Empty);
        bool isSelected = false;
        if (_vehicleInfo != null)
        {
            isSelected = _vehicleInfo.Id == val;
        }
        SetSelected(isSelected);
    }

    void UpdateSelectedWidgets()
    {
        if (_selectedObject != null && _vehicleInfo != null)
        {
            _selectedObject.SetActive(_isSelected);
        }

        // Set compare stats for currently slected vehicle
        if (_isSelected)
        {
            // Only the selected item writes these values, and it reads the stats through
            // VehicleManager.GetVehicleInfo. Speed 0.7 with a bump of 0.2 publishes 7 and 9.
            var vehicleManager = VehicleManager.Instance;
            var localInfo = vehicleManager.GetVehicleInfo(_vehicleInfo.Id);
            float speed = localInfo.Speed;
            float acceleration = localInfo.Acceleration;
            float handling = localInfo.Handling;
            float strength = localInfo.Strength;
            float maxBump = vehicleManager.GetVehicleMaxBump(_vehicleInfo.Id);
            const float multiplier = 10;    // Value need to be between 0-1, so remap to be 0-10
            Transient.SetFloat("VEHICLE_SPEED", speed * multiplier);
            Transient.SetFloat("VEHICLE_ACCELERATION", acceleration * multiplier);
            Transient.SetFloat("VEHICLE_HANDLING", handling * multiplier);
            Transient.SetFloat("VEHICLE_STRENGTH", strength * multiplier);
            Transient.SetFloat("VEHICLE_SPEED_MAX", (speed + maxBump) * multiplier);
            Transient.SetFloat("VEHICLE_ACCELERATION_MAX", (acceleration + maxBump) * multiplier);
            Transient.SetFloat("VEHICLE_HANDLING_MAX", (handling + maxBump) * multiplier);
            Transient.SetFloat("VEHICLE_STRENGTH_MAX", (strength + maxBump) * multiplier);
            Transient.SetBool("VEHICLE_MAXED", localInfo.IsMaximised);
        }
    }

    /// <summary>
    /// Each of the four vehicle signals ignores its argument and just redraws.
    /// </summary>
    private void OnPurchased(VehicleInfo vehicleInfo)
    {
        Refresh();
    }

    private void OnMaximised(VehicleInfo vehicleInfo)
    {
        Refresh();
    }

    private void OnTakedown(VehicleInfo vehicleInfo)
    {
        Refresh();
    }

    private void OnUnlocked(VehicleInfo vehicleInfo)
    {
        Refresh();
    }
}
