/*
 * Drives the garage screen for whichever vehicle the list has selected. It toggles the equip,
 * equipped, maximise and IAP buttons, and writes cost, price and state flags into Transient under
 * GARAGE_* and MAXIMISE_* keys. Button handlers buy with cash or by in-app purchase, maximise, and
 * equip, and they open the store when cash falls short. Selection changes, player vehicle changes
 * and the static purchase and maximise signals all lead to RefreshButtons, and purchase and
 * maximise also recompute the completion percentage.
 */
using UnityEngine;
using System.Collections.Generic;

public class GarageScreen : UIScreen {
	
	public VehicleUIList vehicleList;
	
	public GameObject buyButton;
	public GameObject buyIAPButton;
	public GameObject equipButton;
	public GameObject equippedButton;
	public GameObject maximiseButton;
	
	[SerializeField] private Camera _gridScreenshotCamera;
	
	private Player _player;
	private string _id;
	
	/// <summary>
	/// Flags handed to the store screen when cash is short; Start fills in Cash and Vehicles only
	/// if the list is still empty.
	/// </summary>
	private List<string> _storeFlags = new List<string>();
	
	void Start () {
		
		_player = GameManager.Instance.player;
		if (vehicleList != null) {
			vehicleList.sigVehicleSelectionChanged += OnVehicleSelectionChanged;
		}

        VehicleManager.sigVehiclePurchased += OnVehiclePurchased;
		VehicleManager.sigVehicleMaximised += OnVehicleMaximised;
		GameManager.Instance.PlayerProxy.sigVehicleSetupChanged += OnPlayerVehicleChanged;
		// Runs the current selection through the selection handler so the buttons and Transient
		// values are set before any event fires.
		OnVehicleSelectionChanged(vehicleList != null ? vehicleList.SelectedVehicle : null);
		
		if (_storeFlags.Count == 0) {
			_storeFlags.Add("Cash");
			_storeFlags.Add("Vehicles");
		}
		
		UpdateGarageCompletion();
	}
	
	void OnDestroy () {
		VehicleManager.sigVehiclePurchased -= OnVehiclePurchased;
		VehicleManager.sigVehicleMaximised -= OnVehicleMaximised;
		GameManager.Instance.PlayerProxy.sigVehicleSetupChanged -= OnPlayerVehicleChanged;
	}
	
	private void OnVehicleSelectionChanged(VehicleSetup vehicleSetup) {
		if (vehicleSetup != null) {
			_id = vehicleSetup.id;
		} else {
			_id = null;
		}
		RefreshButtons(_id);
	}
	
	private void OnPlayerVehicleChanged(VehicleProxy proxy, VehicleSetup vehicleSetup) {
		RefreshButtons(_id);
	}
	
	private void OnVehiclePurchased(VehicleInfo vehicleInfo) {
		UpdateGarageCompletion();
		// Only a purchase of the selected vehicle equips it and switches the list to the Purchased
		// filter; other purchases just update completion.
		if (_id == vehicleInfo.Id) {
			EquipSelected();
			if (vehicleList != null) {
				vehicleList.Filter = VehicleFilter.Purchased;
			}
			RefreshButtons(_id);
		}
	}

    private void OnVehicleMaximised(VehicleInfo vehicleInfo) {
		UpdateGarageCompletion();
        if (_id == vehicleInfo.Id) {
            RefreshButtons(_id);
        }
    }
	
	private void RefreshButtons(string selectedVehicleId) {
		VehicleManager vehicleManager = VehicleManager.Instance;
		VehicleInfo vehicleInfo = vehicleManager.GetVehicleInfo(selectedVehicleId);
		// With no selection, every toggled button is hidden and the Transient values keep whatever
		// the last selection wrote.
		if (string.IsNullOrEmpty(selectedVehicleId)) {
			if (equipButton != null) {
				equipButton.SetActive(false);
			}
			
			if (equippedButton != null) {
				equippedButton.SetActive(false);
			}
			
			if (maximiseButton != null) {
				maximiseButton.SetActive(false);
			}
			
			if (buyIAPButton != null) {
				buyIAPButton.SetActive(false);
			}
		} else {
			bool isPurchased = vehicleInfo.IsPurchased;
			bool isLocked = vehicleInfo.IsLocked;
			bool isMaximised = vehicleInfo.IsMaximised;
			// Equipped means the player's current setup has the same id as the selection.
			bool isEquipped = GameManager.Instance.PlayerProxy.VehicleSetup.id == selectedVehicleId;
			
			if (equipButton != null) {
				equipButton.SetActive(isPurchased && !isEquipped);
			}
			
			if (equippedButton != null) {
				equippedButton.SetActive(isPurchased && isEquipped);
			}
			
			if (maximiseButton != null) {
				maximiseButton.SetActive(isPurchased && !isMaximised);
			}
			
			if (buyIAPButton != null) {
				buyIAPButton.SetActive(!isPurchased);
			}
			
			int cost = vehicleManager.GetVehicleCost(selectedVehicleId);
			Transient.SetInt("GARAGE_VEHICLE_COST", cost);

			int maxCost = vehicleManager.GetVehicleMaxCost(selectedVehicleId);
			Transient.SetInt("MAXIMISE_VEHICLE_COST", maxCost);

			string price = vehicleInfo.GetLocalizedPrice();
			Transient.SetString("GARAGE_VEHICLE_IAP_PRICE", price);
			
			Transient.SetBool("GARAGE_VEHICLE_IS_LOCKED", isLocked);
			Transient.SetBool("GARAGE_VEHICLE_IS_PURCHASED", isPurchased);
			// Example: unlocked and not purchased sets both IS_LOCKED_OR_NOT_PURCHASED and
			// IS_NOT_LOCKED_AND_NOT_PURCHASED true; locked and not purchased sets only the first.
			Transient.SetBool("GARAGE_VEHICLE_IS_LOCKED_OR_NOT_PURCHASED", isLocked || !isPurchased);
			Transient.SetBool("GARAGE_VEHICLE_IS_NOT_LOCKED_AND_NOT_PURCHASED", !isLocked && !isPurchased);
		}
	}
	
	public void UnlockSelected() {
		if (vehicleList != null && vehicleList.SelectedVehicleInfo != null) {
			vehicleList.SelectedVehicleInfo.IsLocked = false;
		}
	}
	
	public void EquipSelected() {
		if (vehicleList == null) {
			return;
		}
		
		VehicleSetup vehicleSetup = vehicleList.SelectedVehicle;
		VehicleInfo vehicleInfo = vehicleList.SelectedVehicleInfo;
		// Equipping a vehicle that is not purchased does nothing.
		if (vehicleInfo.IsPurchased) {
			_player.SetVehicle(vehicleSetup);
		}
	}
	
	public void BuySelected() {
		if (vehicleList == null) {
			return;
		}
		VehicleInfo vehicleInfo = vehicleList.SelectedVehicleInfo;
		// Both the cash check and SpendCash's result gate the purchase; IsPurchased is set only
		// when spending reports success.
		if (_player.Cash >= vehicleInfo.Cost) {
			bool spent = _player.SpendCash(vehicleInfo.Cost);
			if (spent) {
				vehicleInfo.IsPurchased = true;
			}
		} else {
			StoreScreen.Instance.ShowWithFlags(_storeFlags);
		}
	}
	
	public void BuyWithIAP() {
		if (vehicleList == null) {
			return;
		}
		
		// The selected vehicle id also serves as the in-app product id.
		InAppProduct iap = InAppPurchaseManager.Instance.FindProduct(_id);
		InAppPurchaseManager.Instance.TryPurchase(iap);
	}

	public void MaximiseSelected() {
		if (vehicleList == null) {
			return;
		}
		VehicleInfo vehicleInfo = vehicleList.SelectedVehicleInfo;
		// Uses the same gate as buying, but with the maximise cost, and sets IsMaximised on
		// success.
		if (_player.Cash >= vehicleInfo.MaxCost) {
			bool spent = _player.SpendCash(vehicleInfo.MaxCost);
			if (spent) {
				vehicleInfo.IsMaximised = true;
			}
		} else {
			StoreScreen.Instance.ShowWithFlags(_storeFlags);
		}
	}

	private void UpdateGarageCompletion() {
		VehicleManager mgr = VehicleManager.Instance;

		// Every vehicle is worth 5 points for being maximised, and a vehicle with a positive cost
		// adds 10 more for being purchased. Example: a free car that is maximised plus a paid car
		// that is purchased but not maximised gives 15 of 20, published as 75. With no vehicles,
		// 0/0 yields NaN.
		int total = 0;
		int maxTotal = 0;
		
		List<VehicleInfo> vehicleInfos = mgr.VehicleInfos;
		for (int i = 0; i < vehicleInfos.Count; i++) {
			VehicleInfo info = vehicleInfos[i];
			if (info.Cost > 0) {
				if (info.IsPurchased) {
					total += 10;
				}
				maxTotal += 10;
			}
			if (info.IsMaximised) {
				total += 5;
			}
			maxTotal += 5;
		}
		
		float perc = (float)total / maxTotal;
		Transient.SetFloat("GARAGE_COMPLETION", perc * 100.0f);
	}

	// The selected car's picture for the vehicle grid, named by its id as VehicleInfo loads it.
	public void GenerateGridScreenshots() {
		if (_id != null) {
			ScreenshotHelper.TakeScreenShot(System.IO.Path.Combine(Application.persistentDataPath, _id + ".png"), _gridScreenshotCamera, 256, 256);
		}
	}
	
	public void GenerateIAPScreenshots() {
	}
	
	public void BuyAllCars() {
		VehicleManager.Instance.SetAllVehiclesPurchased(true);
	}
	
	public void MaxAllCars() {
		VehicleManager.Instance.SetAllVehiclesMaximised(true);
	}
}
