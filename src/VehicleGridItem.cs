/*
 * A grid cell for one vehicle: it shows the vehicle's icon, passes purchase state to the icon's
 * material through a property block, and shows a lock overlay for locked, unpurchased vehicles.
 * SelectInGarage goes back to the previous screen and selects the vehicle in the main vehicle list
 * under a filter that matches its state.
 */
using UnityEngine;

public class VehicleGridItem : ScrollListItem
{
    [SerializeField]
    private SpriteRenderer _icon;
    [SerializeField]
    private Renderer _locked;

    [SerializeField]
    private VehicleUIList _mainVehicleList;

    private VehicleInfo _vehicleInfo;

    private MaterialPropertyBlock _matPropBlock;

    void OnEnable()
    {
        Refresh();
    }

    public void SetVehicle(VehicleInfo vehicleInfo)
    {
        if (_vehicleInfo == vehicleInfo)
            return;

        _vehicleInfo = vehicleInfo;

        Refresh();
    }

    void Refresh()
    {
        if (_vehicleInfo == null)
            return;

        if (_matPropBlock == null)
            _matPropBlock = new MaterialPropertyBlock();

        // Reading the current block first keeps the renderer's other per-renderer overrides when
        // _IsPurchased is written back.
        if (_icon != null)
            _icon.GetPropertyBlock(_matPropBlock);

        // Mask icon when locked (only used when no mask texture is set)
        _matPropBlock.SetFloat("_IsPurchased", _vehicleInfo.IsPurchased ? 1 : 0);

        // Apply property block(s)
        if (_icon != null)
        {
            _icon.sprite = _vehicleInfo.Icon;
            _icon.SetPropertyBlock(_matPropBlock);
        }

        if (_locked != null)
        {
            // Purchased vehicles never show the lock, even if IsLocked is still true.
            _locked.enabled = !_vehicleInfo.IsPurchased && _vehicleInfo.IsLocked;
        }
    }

    public void SelectInGarage()
    {
        // Go back first!
        UIScreenManager.Instance.BackToPrevScreen();

        // The back navigation above runs even when no list or vehicle is set.
        if (_mainVehicleList != null && _vehicleInfo != null)
        {
            // Purchased takes precedence over locked; a vehicle that is neither falls under
            // Unlocked.
            VehicleFilter newFilter = VehicleFilter.Unlocked;
            if (_vehicleInfo.IsPurchased)
            {
                newFilter = VehicleFilter.Purchased;
            }
            else if (_vehicleInfo.IsLocked)
            {
                newFilter = VehicleFilter.Locked;
            }

            _mainVehicleList.SetFilter(newFilter);
            _mainVehicleList.SetSelectionImmediately(_vehicleInfo);
        }
    }
}
