using System.Collections.Generic;
using UnityEngine;

//! Non-standard store screen - taken from Store.cs. This screen actually has the logic contained within (lot more specific)
[RequireComponent(typeof(UIScreen))]
public class StoreScreen : SingletonBehaviour<StoreScreen>
{
	//! Base listener for the screen
	private UIScreen _uiScreen;

	//! Default list of filters on the store
	[SerializeField] private List<string> _defaultFlags = new List<string>();
	
	//! Filters on the cash store
	[SerializeField] private List<string> _cashStoreFlags = new List<string>();

	//! Scratch flags to store temporary ones easily
	[SerializeField] private List<string> _scratchFlags = new List<string>();

	//! GameObject containing the item selectors (online controls)
	public GameObject onlineControls;
	
	//! GameObject shown when the store is offline
	public GameObject offlineControls;
	
	//! Store list controller (e.g. vehicles, unlocks)
	[SerializeField] private StoreList _storeList;
	
	//! Property to access the UIScreen component
	public UIScreen UIScreen
	{
		get
		{
			InitProperties();
			return _uiScreen;
		}
	}
	
	private void Start()
	{
		InitProperties();
		
		// The store subscribes before reading the current state, so it can also be switched when
		// initialisation reports later.
		InAppPurchaseManager.sigOnInitialised += OnIAPsInitialised;
		
		// This reads IsInitialized from the InAppPurchaseManager singleton to choose the starting
		// controls.
		SetOnline(InAppPurchaseManager.Instance.IsInitialized);
	}
	
	private void OnDestroy()
	{
		InAppPurchaseManager.sigOnInitialised -= OnIAPsInitialised;
	}
	
	private void InitProperties()
	{
		if (_uiScreen == null)
		{
			_uiScreen = GetComponent<UIScreen>();
		}
	}

	//! Listener for iap initialization
	private void OnIAPsInitialised(bool success)
	{
		SetOnline(success);
	}

	//! Switches between online and offline controls
	private void SetOnline(bool isOnline)
	{
		if (onlineControls != null)
		{
			// The two control sets are always shown opposite to each other.
			onlineControls.SetActive(isOnline);
		}
		
		if (offlineControls != null)
		{
			offlineControls.SetActive(!isOnline);
		}
	}
	
	//! Sets the filter flags on the store items (which ones the store list will show)
	public void SetStoreFlags(List<string> flags)
	{
		if (_storeList != null)
		{
			_storeList.Refresh(flags);
		}
	}

	//! Sets the flags and then opens the modal
	public void ShowWithFlags(List<string> flags)
	{
		// Caches _uiScreen first because it can be called before Start has run.
		InitProperties();
		SetStoreFlags(flags);
		UIScreenManager.Instance.SetScreen(_uiScreen);	
	}
	
	//! Opens with basic store flags
	public void ShowWithDefaultFlags()
	{
		ShowWithFlags(_defaultFlags);	
	}
	
	//! Opens store with cash store flags
	public void ShowWithCashStore()
	{
		ShowWithFlags(_cashStoreFlags);
	}

	//! Scratch method to store single flags easily
	public void ShowWithFlag(string flag)
	{
		// The same list is reused on each call. StoreList.Refresh gets this list, so a later call
		// changes its contents.
		_scratchFlags.Clear();
		_scratchFlags.Add(flag);
		ShowWithFlags(_scratchFlags);
	}
	
	//! Hides the store BACK to the previous screen
	public void TryHide()
	{
		// Only goes back when this store is the current screen, so another screen is not popped by
		// mistake.
		if (UIScreenManager.Instance.Screen == _uiScreen)
		{
			UIScreenManager.Instance.BackToPrevScreen();
		}
	}
}
