/*
 * Scroll list of every vehicle in VehicleManager, filtered by purchased, locked or unlocked state
 * and sorted for display. Start builds one pooled VehicleUIItem per VehicleInfo, then ties the
 * selection to the player's current vehicle and to the "VEHICLE_FILTER" transient. Filtering
 * disables the items that don't match, rebuilds and sorts ActiveItems, reorders the siblings and
 * reselects the previous vehicle if it is still visible. Selection changes go out as the
 * "VEHICLE_SELECT" and "VEHICLE_VALID" transients and through sigVehicleSelectionChanged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class VehicleUIList : ScrollList
{
    public VehicleUIItem itemPrefab;
    public Action<VehicleSetup> sigVehicleSelectionChanged;

    [SerializeField] private VehicleFilter _filter = VehicleFilter.Purchased;

    private List<VehicleInfo> _vehicleInfos = new List<VehicleInfo>();
    public List<VehicleInfo> VehicleInfos { get { return _vehicleInfos; } }

    private string _vehicleFilterTransientId = "VEHICLE_FILTER";

    public VehicleFilter Filter
    {
        get { return _filter; }
        set
        {
            SetFilter(value);
        }
    }

    public VehicleSetup SelectedVehicle
    {
        get
        {
            var info = SelectedVehicleInfo;
            return info != null ? info.VehicleSetup : null;
        }
    }

    public VehicleInfo SelectedVehicleInfo
    {
        get
        {
            // _selectedIx indexes ActiveItems, whose entry is then used as the index into
            // _vehicleInfos. Returns null when the filter leaves nothing selectable.
            if (_vehicleInfos != null && _selectedIx >= 0 && _selectedIx < ActiveItems.Count)
            {
                int itemIx = ActiveItems[_selectedIx];
                return _vehicleInfos[itemIx];
            }
            return null;
        }
    }

    void Start()
    {
        if (listContent != null && itemPrefab != null)
        {
            // Get rid of any items that are in the list already, since the count of
            // items cannot be reliably modified at runtime
            for (int i = listContent.childCount - 1; i >= 0; i--)
            {
                Transform item = listContent.GetChild(i);
                item.gameObject.SetActive(false);
            }

            BuildVehicleItems();
        }

        sigSelectionChanged += OnSelectionChanged;
        GameManager.Instance.PlayerProxy.sigVehicleSetupChanged += OnPlayerVehicleSetupChanged;
        // Subscribes, then selects the player's current vehicle straight away.
        OnPlayerVehicleSetupChanged(GameManager.Instance.PlayerProxy, GameManager.Instance.PlayerProxy.VehicleSetup);

        Transient.AddChangedSignal(_vehicleFilterTransientId, OnFilterTransientChanged);
        int targetIx = _selectedIx;
        _selectedIx = -1; // Hack resetting index to force an update
        // Clearing the index first means the stored index is applied again instead of being
        // skipped as unchanged.
        SetSelectionImmediately(targetIx);
    }

    void BuildVehicleItems()
    {
        var vehicleManager = VehicleManager.Instance;

        _vehicleInfos.Clear();
        for(int i=0; i< vehicleManager.VehicleInfos.Count; ++i)
        {
            var vehicleInfo = vehicleManager.VehicleInfos[i];
            // Purchases and unlocks change which filter a vehicle falls under, so each one
            // refilters the list.
            vehicleInfo.sigPurchased += OnVehiclePurchased;
            vehicleInfo.sigUnlocked += OnVehicleUnlocked;

            _vehicleInfos.Add(vehicleInfo);
        }

        for (int i= 0; i<_vehicleInfos.Count; ++i)
        {
            var item = SimplePool.Spawn(itemPrefab.gameObject, Vector3.zero, Quaternion.identity).GetComponent<VehicleUIItem>();
            AddItem(item); // Add before calling SetVehicle() - would be nice to change this behaviour

            item.SetVehicle(_vehicleInfos[i]);
            item.gameObject.SetActive(true);
        }

        _filter = (VehicleFilter)(-1); // hack to make sure SetFilter always works
        // This also writes Purchased into the filter transient, so every build starts on that
        // filter.
        SetFilter(VehicleFilter.Purchased);
    }

    void OnFilterTransientChanged(string id)
    {
        // A missing transient reads as 0 and is cast straight to the enum.
        var filter = (VehicleFilter)Transient.GetInt(id, 0);
        SetFilter(filter);
    }

    void RefreshFilter()
    {
        // When nothing valid is selected, falls back to item index 0.
        var oldSelected = 0;
        if (_selectedIx >= 0 && _selectedIx < ActiveItems.Count)
        {
            oldSelected = ActiveItems[_selectedIx];
        }

        for(int i=0; i< _items.Count; ++i)
        {
            var uiItem = _items[i].GetComponent<VehicleUIItem>();
            if(uiItem == null)
            {
                continue;
            }

            bool enableItem = true;
            // Purchased shows bought vehicles, Locked shows unbought locked ones, Unlocked shows
            // unbought unlocked ones, and any other value shows all vehicles.
            if(_filter == VehicleFilter.Purchased)
            {
                enableItem = uiItem.VehicleInfo.IsPurchased;
            }
            else if(_filter == VehicleFilter.Locked)
            {
                enableItem = (!uiItem.VehicleInfo.IsPurchased) && (uiItem.VehicleInfo.IsLocked);
            }
            else if (_filter == VehicleFilter.Unlocked)
            {
                enableItem = (!uiItem.VehicleInfo.IsLocked) && (!uiItem.VehicleInfo.IsPurchased);
            }
            // Each item's enabled flag carries the filter result into RefreshActiveItems.
            uiItem.enabled = enableItem;
        }

        RefreshActiveItems();

        // Sort the active items so they are shown in the correct order
        ActiveItems.Sort((int ix1, int ix2) =>
        {
            var vie1 = _items[ix1] as VehicleUIItem;
            var vie2 = _items[ix2] as VehicleUIItem;

            // Under Locked, fewer takedowns remaining comes first (3 before 5); ties and all other
            // filters fall back to Index order.
            if (_filter == VehicleFilter.Locked)
            {
                int takedownsRemaining1 = vie1.VehicleInfo.TakedownsRemaining;
                int takedownsRemaining2 = vie2.VehicleInfo.TakedownsRemaining;
                if (takedownsRemaining1 != takedownsRemaining2)
                {
                    return takedownsRemaining1.CompareTo(takedownsRemaining2);
                }
            }

            return vie1.VehicleInfo.Index.CompareTo(vie2.VehicleInfo.Index);
        });

        // set the active items as last sibling in the order we want them shown
        for(int i=0; i<ActiveItems.Count; ++i)
        {
            // Moving each item to the end in sorted order makes the hierarchy order match
            // ActiveItems for the layout.
            var itemIx = ActiveItems[i];
            _items[itemIx].transform.SetAsLastSibling();
        }
        RebuildLayout();

        // If the old item was filtered out, IndexOf gives -1 and Max turns that into 0, the first
        // visible item.
        int newSelectedIx = Mathf.Max(0, ActiveItems.IndexOf(oldSelected));
        _selectedIx = -1; // hack to refresh
        _targetIx = -1; // hack to refresh
        SetSelectionImmediately(newSelectedIx);
    }

    void OnSelectionChanged(ScrollListItem item)
    {
        var vehicleSetup = SelectedVehicle;
        string id = null;
        if(vehicleSetup != null)
        {
            id = vehicleSetup.id;
        }

        Debug.LogFormat("VEHICLE SELECTED {0}", id);
        // With no selection, id stays null and VEHICLE_VALID is false.
        Transient.SetBool("VEHICLE_VALID", vehicleSetup != null);
        Transient.SetString("VEHICLE_SELECT", id);

        if(sigVehicleSelectionChanged != null)
        {
            sigVehicleSelectionChanged(vehicleSetup);
        }
    }

    void OnPlayerVehicleSetupChanged(VehicleProxy proxy, VehicleSetup vehicleSetup)
    {
        var vehicleInfo = VehicleManager.Instance.GetVehicleInfo(vehicleSetup.id);
        int idx = _vehicleInfos.IndexOf(vehicleInfo);
        // Gives -1 when the player's vehicle is filtered out, and that value is still passed on.
        int itemIdx = ActiveItems.IndexOf(idx);
        if (_selectedIx != itemIdx)
        {
            SetSelectionImmediately(itemIdx);
        }
    }

    public void SetFilter(VehicleFilter filter)
    {
        if (_filter != filter)
        {
            // The filter is assigned before the transient write, so any re-entry through
            // OnFilterTransientChanged finds it equal and returns.
            _filter = filter;
            Transient.SetInt(_vehicleFilterTransientId, (int)filter);

            RefreshFilter();
        }
    }

    void OnVehicleUnlocked(VehicleInfo vehicleInfo)
    {
        RefreshFilter();
    }

    void OnVehiclePurchased(VehicleInfo vehicleInfo)
    {
        RefreshFilter();
    }

    // Convenience method to scroll to vehicle
    public void SetSelectionImmediately(VehicleInfo vehicleInfo)
    {
        int idx = _vehicleInfos.IndexOf(vehicleInfo);
        int itemIdx = ActiveItems.IndexOf(idx);
        // Unlike the player handler, this does nothing when the vehicle is not visible.
        if(itemIdx >= 0)
        {
            SetSelectionImmediately(itemIdx);
        }
    }

}
