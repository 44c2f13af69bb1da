/*
 * Tracks the player's car, lives, cash and race tokens, persisting the currencies and the chosen
 * vehicle through PrefsManager and mirroring values into Transient keys. Start only hooks
 * BaseGameManager initialisation. OnGameInitialised then caches the vehicle components, subscribes
 * to session, race, vehicle, purchase, reward and ad events, and loads saved cash, tokens and
 * vehicle; it falls back to ResetToDefaults when no saved vehicle can be applied. Inside this
 * class, cash and tokens change only through SetCash and SetRaceTokens, which persist the value
 * and raise a changed signal plus an added or removed signal. Session events reset lives, boost,
 * missiles and upgrade levels, while boost and missile callbacks feed HUD values.
 */
using UnityEngine;
using System.Collections.Generic;

public class Player : MonoBehaviour {

    public int maxLives = 1;
	/// <summary>
	/// Remaining lives for the current session; OnStartSession refills it to maxLives for Endless,
	/// Race and Tutorial sessions, and Revive can push it above maxLives.
	/// </summary>
	public int lives;
    [SerializeField] private bool _infiniteLives;
    /// <summary>
    /// Update shows widget i only while lives &gt; i, so the widget count should match the largest
    /// lives value you want drawn.
    /// </summary>
    public List<GameObject> livesUIWidgets = new List<GameObject>();
    [SerializeField] private AlertManager _speechAlertManager;
    [SerializeField] private AlertPrefab _speechAlertPrefab;

    public float styleToCashConversionrate = 0.015f;

    [SerializeField] private int _defaultRaceTokens = 3;

    /// <summary>
    /// Amount granted by ResetToDefaults after the existing balance has been spent to zero.
    /// </summary>
    private int _startingCash = 2000;

    [Header("Audio")]
    public SFXPreset boostActivateSFX;

    public System.Action<Player> sigOutOfLives;
    public System.Action<Player, int> sigCashChanged;
    public System.Action<Player, int> sigCashAdded;
    public System.Action<Player, int> sigCashRemoved;
    public System.Action<Player, bool> sigInfiniteRaceTokensChanged;
    public System.Action<Player, int> sigRaceTokensChanged;
    public System.Action<Player, int> sigRaceTokensAdded;
    public System.Action<Player, int> sigRaceTokensRemoved;

    private int _cash;
    private bool _infiniteRaceTokens;
    private int _raceTokens;

    private VehiclePhysics _vehiclePhysics;
	private VehicleProxy _vehicleProxy;
	private VehicleInfo _vehicleInfo;
	private VehicleDamage _vehicleDamage;
    private MissileLauncher _missileLauncher;
    private AutoAccelerate _autoAccelerate;

    /// <summary>
    /// Proxy distance captured at session start; SessionDistance subtracts it from the current
    /// distance.
    /// </summary>
    private float _sessionStartDistance;

    /// <summary>
    /// Pref keys; OnPrefsValueChanged compares incoming ids against these same strings, so renaming
    /// one changes both the stored slot and the change routing.
    /// </summary>
    private static string _cashPrefsId = "Cash";
    private static string _raceTokensPrefsId = "RaceTokens";
    private static string _infiniteRaceTokensPrefId = "INFINITE_RACE_TOKENS";
    private static string _playerVehiclePrefId = "PLAYER_VEHICLE";

    public bool InfiniteLives
    {
        get { return _infiniteLives; }
        set { _infiniteLives = value; }
    }

    public int Cash
    {
        get { return _cash; }
    }

    public int RaceTokens
    {
        // While infinite tokens are on, this reports a flat 100 and leaves the stored _raceTokens
        // count untouched, so the real count returns when the flag is cleared.
        get { return _infiniteRaceTokens ? 100 : _raceTokens; }
    }

    public VehicleInfo VehicleInfo
	{
		get { return _vehicleInfo; }
	}

    public AutoAccelerate AutoAccelerate
    {
        get { return _autoAccelerate; }
    }

    public float SessionDistance
    {
        get
        {
            return _vehicleProxy.Distance - _sessionStartDistance;
        }
    }

    public float Distance
    {
        get
        {
            return _vehicleProxy.Distance;
        }
    }

    void Start()
    {
        // Everything else waits for game initialisation, because OnGameInitialised reaches into
        // manager singletons.
        BaseGameManager.sigGameInitialised += OnGameInitialised;
    }

    public void OnGameInitialised()
    {
        // Must run first: the subscriptions below read _vehiclePhysics directly and would throw if
        // it had not been cached yet.
        InitProperties();

        GameManager.sigSessionStarted += OnStartSession;
        GameManager.sigSessionFinished += OnFinishSession;
        RaceManager.sigRaceTrigger += OnRaceTrigger;
        GameManager.Instance.sigOnTakedownBegin += OnTakedownBegin;

        GameManager.Instance.sigCrashCameraShow += OnCrashCameraShow;
        GameManager.Instance.sigCrashCameraHideComplete += OnCrashCameraHideComplete;
        GameManager.Instance.sigExpoModeEnabled += OnExpoModeEnabled;

        VehicleManager.sigVehicleMaximised += OnVehicleMaximised;
        VehicleManager.sigBoostLevelChanged += OnBoostLevelChanged;
        VehicleManager.sigMissileLevelChanged += OnMissileLevelChanged;

        InputManager.Instance.sigDigitalInputHorizontal += _vehiclePhysics.OnDigitalInputHorizontal;

        InAppPurchaseManager.sigOnProductPurchased += OnProductPurchased;
        RewardManager.Instance.sigRewardCollected += OnRewardCollected;

        InAppProduct infiniteRacetokensProduct = InAppPurchaseManager.Instance.FindProduct("IAP_RACE_TOKENS_INFINITE");
        infiniteRacetokensProduct.sigOwnedChanged += OnInfiniteRaceTokensOwnedChanged;

        AdManager.Instance.sigRewardedAdComplete += OnRewardedAdComplete;

        _vehiclePhysics.sigBoostBegin += OnBoostBegin;
        _vehiclePhysics.sigBoostChanged += OnBoostChanged;
        MissileLauncher missileLauncher = GetComponent<MissileLauncher>();

        if (missileLauncher != null)
        {
            missileLauncher.sigCooldownChanged += OnMissileCooldownChanged;
        }

        // Hooked before the stored cash is loaded, so a non-zero saved balance already triggers
        // RefreshUpgradableItems through SetCash.
        sigCashChanged += OnCashChanged;

        SetCash(PrefsManager.GetSecuredInt(_cashPrefsId, 0));
        // A missing token key starts the player with _defaultRaceTokens, whereas a missing cash
        // key starts at 0.
        SetRaceTokens(PrefsManager.GetSecuredInt(_raceTokensPrefsId, _defaultRaceTokens));
        bool enabledInfiniteRaceTokens = PrefsManager.GetSecuredBool(_infiniteRaceTokensPrefId, false);
        SetInfiniteRaceTokens(enabledInfiniteRaceTokens);

        bool playerVehicleSet = false;

        if(PrefsManager.HasKey(_playerVehiclePrefId))
        {
            string vehicleId = PrefsManager.GetString(_playerVehiclePrefId, string.Empty);

            Debug.Log("EXISTING PLAYER VEHCILE " + vehicleId);

            playerVehicleSet = SetVehicleFromId(vehicleId);
        }

        // Registered after the initial loads. If a write later raises its own changed signal, the
        // value read back matches the field, and the equality guards in the setters turn it into a
        // no-op.
        PrefsManager.AddChangedSignal(_cashPrefsId, OnPrefsValueChanged);
        PrefsManager.AddChangedSignal(_raceTokensPrefsId, OnPrefsValueChanged);
        PrefsManager.AddChangedSignal(_infiniteRaceTokensPrefId, OnPrefsValueChanged);
        PrefsManager.AddChangedSignal(_playerVehiclePrefId, OnPrefsValueChanged);

        // Reached both when no vehicle was saved and when the saved id no longer resolves to a
        // setup and info pair.
        if (!playerVehicleSet)
        {
            Debug.Log("NO EXISTING PLAYER VEHCILE USING DEFAULT");
            ResetToDefaults();
        }
    }

    /// <summary>
    /// Routes an external pref change back through the matching setter so signals and Transient
    /// mirrors stay in step. A missing token key reads as 0 here, not _defaultRaceTokens.
    /// </summary>
    private void OnPrefsValueChanged(string id)
    {
        if (id == _cashPrefsId)
        {
            SetCash(PrefsManager.GetSecuredInt(_cashPrefsId, 0));
        }

        if (id == _raceTokensPrefsId)
        {
            SetRaceTokens(PrefsManager.GetSecuredInt(_raceTokensPrefsId, 0));
        }

        if (id == _infiniteRaceTokensPrefId)
        {
            SetInfiniteRaceTokens(PrefsManager.GetSecuredBool(_infiniteRaceTokensPrefId, false));
        }

        if (id == _playerVehiclePrefId)
        {
            SetVehicleFromId(PrefsManager.GetString(_playerVehiclePrefId, string.Empty));
        }
    }


    /// <summary>
    /// Ends with cash at exactly _startingCash: SpendCash(_cash) always succeeds and drops to 0,
    /// raising sigCashRemoved, then IncrementCash raises sigCashAdded. For example, 750 goes to 0
    /// and then to 2000. Only the infinite-token flag is cleared; the token count is left as is.
    /// </summary>
    public void ResetToDefaults()
    {
        // Reset cash
        SpendCash(_cash);

        // Reset race tokens
        SetInfiniteRaceTokens(false);

        // Reset vehicle
        SetDefaultVehicle();

        // And then add some cash
        IncrementCash(_startingCash, false);
    }

    /// <summary>
    /// Does nothing if the default vehicle's id has no VehicleSetup.
    /// </summary>
    public void SetDefaultVehicle()
    {
        VehicleInfo defaultVehicleInfo = VehicleManager.Instance.GetPlayerDefaultVehicle();
        VehicleSetup defaultVehicleSetup = VehicleManager.Instance.GetVehicleSetup(defaultVehicleInfo.Id);

        if (defaultVehicleSetup != null)
        {
            SetVehicle(defaultVehicleSetup);
        }
    }

	/// <summary>
	/// Lazily caches components, each only while still null, so it is safe to call repeatedly. The
	/// destroyed-vehicle handler is therefore subscribed once, on the first fetch of
	/// VehiclePhysics.
	/// </summary>
	void InitProperties()
	{
		if( _vehiclePhysics == null )
        {
			_vehiclePhysics = GetComponent<VehiclePhysics>();
            _vehiclePhysics.sigOnVehicleDestroyed += OnVehicleDestroyed;
		}

        if ( _vehicleProxy == null)
		{
			// The proxy is looked up through VehicleManager using the physics component, so
			// VehiclePhysics must be cached first.
			_vehicleProxy = VehicleManager.Instance.GetVehicleProxy(_vehiclePhysics);
		}

		if( _vehicleDamage == null )
		{
			_vehicleDamage = GetComponent<VehicleDamage>();
		}

		if( _missileLauncher == null )
		{
			_missileLauncher = GetComponent<MissileLauncher>();
		}

        if (_autoAccelerate == null)
        {
            _autoAccelerate = GetComponent<AutoAccelerate>();
        }
    }

	void Update()
	{
		// Example: lives = 2 with three widgets leaves widgets 0 and 1 active and hides widget 2;
		// null entries are skipped.
		for (int i = 0; i < livesUIWidgets.Count; i++)
		{
			if( livesUIWidgets[i] != null )
			{
				livesUIWidgets[i].SetActive(lives > i);
			}
		}
	}

    void OnStartSession(SessionType sessionType)
    {
        // Endless gives finite lives; Race and Tutorial make lives infinite; any other session
        // type leaves lives and the infinite flag as they were.
        if (sessionType == SessionType.Endless)
        {
            lives = maxLives;
            InfiniteLives = false;
        }
        else if (sessionType == SessionType.Race || sessionType == SessionType.Tutorial)
        {
            lives = maxLives;
            InfiniteLives = true;
        }

        if (sessionType != SessionType.Tutorial)
        {
            ShowMissileHUD(true);
            ShowBoostHUD(true);
            _vehiclePhysics.SetBoostEnabled(true);
            SetMissilesEnabled(true);
        }
        else
        {
            ShowMissileHUD(false);
            ShowBoostHUD(false);
            _vehiclePhysics.SetBoostEnabled(false);
            SetMissilesEnabled(false);
        }

        // Baseline for SessionDistance, so it starts at 0 each session.
        _sessionStartDistance = _vehicleProxy.Distance;
        _vehicleDamage.Reinit();

		if( _missileLauncher != null )
		{
			_missileLauncher.ResetTimer();
			// Runs after SetMissilesEnabled above, so the launcher ends up disabled here either
			// way; OnRaceTrigger re-enables it when a race begins.
			_missileLauncher.enabled = false;
		}

        _vehiclePhysics.SetBoostAmount(0);
        _vehiclePhysics.SetBoostActive(false);

        // Upgrade levels bought during a session are cleared at the start of each new one.
        ResetUpgradableItems();
    }

    void OnFinishSession(SessionType sessionType, SessionResult sessionResult)
    {
        ShowMissileHUD(false);
        ShowBoostHUD(false);
    }

    void OnRaceTrigger(VehicleProxy vehicleProxy, RaceTriggerType trigger)
    {
        if(trigger == RaceTriggerType.Begin)
        {
            _missileLauncher.enabled = true;
        }
    }

    void OnTakedownBegin(VehiclePhysics vehiclePhysics)
    {
        SetIsInvincible(true);
    }

    void OnCrashCameraShow()
    {
        bool inSession = GameManager.Instance.InSession;

        // Hide the hud while on crash screen
        if (inSession)
        {
            ShowMissileHUD(false);
            ShowBoostHUD(false);
        }
    }

    void OnCrashCameraHideComplete()
    {
        // The HUD and normal UI come back only if the vehicle is not damaged; otherwise they stay
        // hidden as OnCrashCameraShow left them.
        if (!_vehiclePhysics.IsDamaged)
        {
            bool inSession = GameManager.Instance.InSession;

            GameManager.Instance.SetUIVisibility(inSession ? UIVisibility.Game : UIVisibility.Intro);

            ShowMissileHUD(true);
            ShowBoostHUD(true);
        }
        
    }

	void OnVehicleDestroyed(VehiclePhysics vehiclePhysics)
	{
        // Lives only drop while positive and not infinite, and sigOutOfLives fires only on the
        // step that reaches exactly 0, so it is raised once per run-out.
        if (lives > 0)
		{
            if( !InfiniteLives)
            {
                lives -= 1;
    			if(lives == 0 && sigOutOfLives != null)
    			{
    				sigOutOfLives(this);
    			}
            }
        }
	}

    /// <summary>
    /// Adds a life and hands the vehicle to GameManager's out-of-bounds handling with the flag set.
    /// It then makes the car invincible, which OnTakedownBegin also does.
    /// </summary>
    public void Revive()
    {
        lives++;

        GameManager.Instance.OnVehicleOutOfBounds(_vehiclePhysics, true);
        SetIsInvincible(true);
    }

	public void SetIsInvincible(bool isInvincible)
	{
		if(_vehicleDamage != null )
		{
			_vehicleDamage.SetIsInvincible(isInvincible);
		}
	}

	public void IncrementCash(int amount, bool showRewardScreen = false)
	{
		// Zero or negative amounts are ignored entirely, so no signals fire and no reward screen
		// is shown.
		if(amount > 0)
		{
			SetCash(_cash + amount);

            if (showRewardScreen)
            {
                ShowRewardScreen(string.Empty, "UNIT_CASH", amount);
            }
		}
	}

	/// <summary>
	/// Non-positive amounts succeed without changing anything. An amount above the balance returns
	/// false and leaves cash untouched, so callers must check the result.
	/// </summary>
	public bool SpendCash(int amount)
	{
		bool success = true;
		if(amount > 0)
		{
			if(_cash >= amount)
			{
				SetCash(_cash - amount);
			}
			else
			{
    			success = false;
			}
		}

		return success;
	}

	void SetCash(int cash)
	{
		// The guard makes setting the same value silent. Example: 2000 to 1500 persists 1500,
		// raises sigCashChanged(1500), then sigCashRemoved(500). Going from 1500 to 2000 raises
		// sigCashAdded(500) instead.
		if( _cash != cash )
		{
            int previousCash = _cash;
			_cash = cash;
            int diffCash = cash - previousCash;

			PrefsManager.SetSecuredInt(_cashPrefsId, _cash);
            Transient.SetInt("PLAYER_CASH", _cash);

			if(sigCashChanged != null)
			{
				sigCashChanged(this, _cash);
			}

            if (diffCash > 0)
            {
                if (sigCashAdded != null)
                {
                    sigCashAdded(this, diffCash);
                }
            }
            else
            {
                if (sigCashRemoved != null)
                {
                    sigCashRemoved(this, -diffCash);
                }
            }
		}
	}

	void OnCashChanged(Player player, int cash)
	{
		RefreshUpgradableItems();
	}

    void OnExpoModeEnabled(bool enable)
    {
        // Disabling expo mode only clears infinite tokens; vehicle purchases and race unlocks
        // granted on enable are not reverted here.
        SetInfiniteRaceTokens(enable);

        if (enable)
        {
            VehicleManager.Instance.SetAllVehiclesPurchased(enable);
            RaceManager.Instance.UnlockAllRaces();
        }
    }

    public void IncrementRaceTokens(int amount)
    {
        if (amount > 0)
        {
            SetRaceTokens(_raceTokens + amount);
        }
    }

    /// <summary>
    /// With infinite tokens, any positive amount succeeds without deducting. Otherwise it behaves
    /// like SpendCash: false and no change when the balance is short.
    /// </summary>
    public bool SpendRaceTokens(int amount)
    {
        bool success = true;
        if (amount > 0)
        {
            if (_infiniteRaceTokens)
            {
                success = true;
            }
            else if (_raceTokens >= amount)
            {
                SetRaceTokens(_raceTokens - amount);
            }
            else
            {
                success = false;
            }
        }

        return success;
    }

    public void SetInfiniteRaceTokens(bool infiniteRaceTokens)
    {
        if(_infiniteRaceTokens != infiniteRaceTokens)
        {
            _infiniteRaceTokens = infiniteRaceTokens;

            // Persisted in prefs and also mirrored into Transient under the same key string.
            PrefsManager.SetSecuredBool(_infiniteRaceTokensPrefId, _infiniteRaceTokens);
            Transient.SetBool(_infiniteRaceTokensPrefId, _infiniteRaceTokens);

            if (sigInfiniteRaceTokensChanged != null)
            {
                sigInfiniteRaceTokensChanged(this, _infiniteRaceTokens);
            }
        }
        
    }

    /// <summary>
    /// Same pattern as SetCash: persist, mirror into Transient, raise the changed signal, then
    /// added or removed with the absolute difference.
    /// </summary>
    void SetRaceTokens(int raceTokens)
    {
        if (_raceTokens != raceTokens)
        {
            int previousRaceTokens = _raceTokens;
            _raceTokens = raceTokens;
            int diffRaceTokens = raceTokens - previousRaceTokens;

            PrefsManager.SetSecuredInt(_raceTokensPrefsId, _raceTokens);
            Transient.SetInt("PLAYER_RACE_TOKENS", _raceTokens);

            if (sigRaceTokensChanged != null)
            {
                sigRaceTokensChanged(this, _raceTokens);
            }

            if (diffRaceTokens > 0)
            {
                if (sigRaceTokensAdded != null)
                {
                    sigRaceTokensAdded(this, diffRaceTokens);
                }
            }
            else
            {
                if (sigRaceTokensRemoved != null)
                {
                    sigRaceTokensRemoved(this, -diffRaceTokens);
                }
            }
        }
    }

	public void TeleportToTrackStart()
    {
        Track track = Track.Instance;
        // Places the car 50 units past ArchivedTrackDistance in lane 2, then reinitialises physics
        // again with true after Teleport's own Reinit(false).
        float distance = track.ArchivedTrackDistance + 50.0f;

        Teleport(distance, 2);
        _vehiclePhysics.Reinit(true);
    }

    public void TeleportToTrackEnd()
    {
        Track track = Track.Instance;
        // 100 units before TrackDistance, lane 2.
        float distance = track.TrackDistance - 100;

        Teleport(distance, 2);
    }

    public void Teleport(float distance, int lane)
    {
        Track track = Track.Instance;

        // Position and heading come from the lane at that distance. After Reinit the car is
        // launched at the player's top speed along the lane, and the proxy distance is overwritten
        // so distance-based logic continues from the new spot.
        Vector3 position = track.GetLanePosition(distance, lane, 0);
        Vector3 forward = track.GetLaneForward(distance, lane);

        _vehiclePhysics.SetPosition(position);
        _vehiclePhysics.SetForward(forward);
        _vehiclePhysics.Reinit(false);
        _vehiclePhysics.Rigidbody.velocity = forward * GameManager.Instance.PlayerPhysics.TopSpeed;

        _vehicleProxy.Distance = distance;
    }

    /// <summary>
    /// Returns false and changes nothing unless the id resolves to both a setup and an info entry.
    /// </summary>
    private bool SetVehicleFromId(string vehicleId)
    {
        bool success = false;

        VehicleSetup vehicleSetup = VehicleManager.Instance.GetVehicleSetup(vehicleId);
        VehicleInfo vehicleInfo = VehicleManager.Instance.GetVehicleInfo(vehicleId);

        if (vehicleSetup != null && vehicleInfo != null)
        {
            SetVehicle(vehicleSetup);
            success = true;
        }

        return success;     
    }

    public void SetVehicle(VehicleSetup vehicleSetup)
	{
		// Ensures the proxy and launcher are cached even if this runs before OnGameInitialised
		// has.
		InitProperties();
		_vehicleProxy.VehicleSetup = vehicleSetup;
		_vehicleInfo = VehicleManager.Instance.GetVehicleInfo(vehicleSetup.id);

        RefreshVehicleStats();

        // Saving the id here is what lets the next OnGameInitialised restore the same car.
        PrefsManager.SetString(_playerVehiclePrefId, vehicleSetup.id);
	}


    #region Vehicle Upgrades

    void RefreshVehicleStats()
    {
        VehicleManager vehicleManager = VehicleManager.Instance;

        string vehicleId = _vehicleProxy.VehicleSetup.id;
        VehicleInfo vehicleInfo = vehicleManager.GetVehicleInfo(vehicleId);

        // Maximised vehicles get a flat bump added to all four stats before clamping. Example:
        // stat 0.8 with bump 0.3 clamps to 1.0.
        float bump = 0.0f;

        if(vehicleInfo.IsMaximised)
        {
            bump = vehicleManager.GetVehicleMaxBump(vehicleId);
        }

        float accelerationStat = vehicleManager.GetVehicleStat(vehicleId, VehicleStatType.Acceleration);
        float topSpeedStat = vehicleManager.GetVehicleStat(vehicleId, VehicleStatType.Speed);
        float handlingStat = vehicleManager.GetVehicleStat(vehicleId, VehicleStatType.Handling);
        float strengthStat = vehicleManager.GetVehicleStat(vehicleId, VehicleStatType.Strength);

        _vehicleProxy.StatsInstance.accelerationXP = Mathf.Clamp01(accelerationStat + bump);
        _vehicleProxy.StatsInstance.topSpeedXP = Mathf.Clamp01(topSpeedStat + bump);
        _vehicleProxy.StatsInstance.handlingXP = Mathf.Clamp01(handlingStat + bump);
        _vehicleProxy.StatsInstance.strengthXP = Mathf.Clamp01(strengthStat + bump);


        int boostLevel = _vehicleInfo.BoostLevel;
        // Boost XP scales its level over 4, so level 2 gives 0.5 and level 4 or above clamps to 1.
        _vehicleProxy.StatsInstance.boostXP = Mathf.Clamp01(boostLevel / 4.0f);

		if( _missileLauncher != null )
        {
            int missileLevel = _vehicleInfo.MissileLevel;
            // One more missile than the level, and power as a fraction of the max. Example: level
            // 2 of max 4 gives 3 missiles at power 0.5.
            _missileLauncher.missileCount = missileLevel + 1;
            _missileLauncher.Power = missileLevel / (float)vehicleManager.MaxMissileLevel;
        }

        RefreshUpgradableItems();
    }

    void ResetUpgradableItems()
    {
        // Clears levels on the cached _vehicleInfo instance, which RefreshUpgradableItems reads
        // back through VehicleManager by the proxy's setup id.
        _vehicleInfo.BoostLevel = 0;
        _vehicleInfo.MissileLevel = 0;
    }

    void RefreshUpgradableItems()
    {
        VehicleManager vehicleManager = VehicleManager.Instance;

        string vehicleId = _vehicleProxy.VehicleSetup.id;
        VehicleInfo vehicleInfo = vehicleManager.GetVehicleInfo(vehicleId);

        // Values published here are half the level ratio. Example: missile level 2 of max 4
        // publishes 0.25.
        int missileLevel = vehicleInfo.MissileLevel;
        Transient.SetInt("UPGRADE_MISSILE_LEVEL", missileLevel);
        float missileRatio = missileLevel / (float)vehicleManager.MaxMissileLevel;
        Transient.SetFloat("UPGRADE_MISSILE_VALUE", missileRatio * 0.5f);

        int boostLevel = vehicleInfo.BoostLevel;
        Transient.SetInt("UPGRADE_BOOST_LEVEL", boostLevel);
        float boostRatio = boostLevel / (float)vehicleManager.MaxBoostLevel;
        Transient.SetFloat("UPGRADE_BOOST_VALUE", boostRatio * 0.5f);

        int missileCost = vehicleInfo.MissileCost;
        Transient.SetInt("UPGRADE_MISSILE_COST", missileCost);

        int boostCost = vehicleInfo.BoostCost;
        Transient.SetInt("UPGRADE_BOOST_COST", boostCost);

        // Available means under max level and affordable. Unaffordable means under max level but
        // costing more than the current cash. At max level both are false. Example: cost 500 with
        // cash 300 and room to upgrade gives available false and unaffordable true.
        bool boostAvailable = boostLevel < vehicleManager.MaxBoostLevel;
        bool missileAvailable = missileLevel < vehicleManager.MaxMissileLevel;

        Transient.SetBool("UPGRADE_BOOST_AVAILABLE" , boostCost <= _cash && boostAvailable);
        Transient.SetBool("UPGRADE_MISSILE_AVAILABLE" , missileCost <= _cash && missileAvailable);

        Transient.SetBool("UPGRADE_BOOST_UNAFFORDABLE", (boostCost > _cash) && boostAvailable);
        Transient.SetBool("UPGRADE_MISSILE_UNAFFORDABLE", (missileCost > _cash) && missileAvailable);
    }

    /// <summary>
    /// A successful purchase jumps the boost level straight to the maximum rather than adding one,
    /// then fills the boost bar. If cash is short, nothing happens and no result is returned.
    /// </summary>
    public void UpgradeBoost()
    {
        int cost = _vehicleInfo.BoostCost;

        if(_cash >= cost)
        {
            bool success = SpendCash(cost);

            if (success)
            {
                _vehicleInfo.BoostLevel = VehicleManager.Instance.MaxBoostLevel;
                _vehiclePhysics.FillBoost();

                StatsManager.UpdateStat("STAT_BOOST_UPGRADES", 1);
            }
        }
    }

    /// <summary>
    /// Same as UpgradeBoost: missile level goes straight to the maximum, and a zero cooldown timer
    /// makes a missile ready at once.
    /// </summary>
    public void UpgradeMissiles()
    {
        int cost = _vehicleInfo.MissileCost;

        if (_cash >= cost)
        {
            bool success = SpendCash(cost);

            if (success)
            {
                _vehicleInfo.MissileLevel = VehicleManager.Instance.MaxMissileLevel;
                _missileLauncher.SetCooldownTimer(0);

                StatsManager.UpdateStat("STAT_MISSILE_UPGRADES", 1);
            }
        }
    }

    public void SetMissilesEnabled(bool enabled)
    {
        _missileLauncher.enabled = enabled;
    }

    public void FillMissileBar()
    {
        _missileLauncher.SetCooldownTimer(0);
    }

    /// <summary>
    /// Only a change to the player's current vehicle triggers a stats refresh; other vehicles are
    /// ignored.
    /// </summary>
    void OnVehicleMaximised(VehicleInfo vehicleInfo)
    {
        if(vehicleInfo == _vehicleInfo)
        {
            RefreshVehicleStats();
        }
    }

    /// <summary>
    /// Matches on id against the proxy's setup, unlike OnVehicleMaximised, which compares
    /// VehicleInfo references.
    /// </summary>
    void OnBoostLevelChanged(VehicleInfo vehicleInfo)
    {
        if (vehicleInfo.Id == _vehicleProxy.VehicleSetup.id)
        {
            RefreshVehicleStats();
        }
    }

    void OnMissileLevelChanged(VehicleInfo vehicleInfo)
    {
        if (vehicleInfo.Id == _vehicleProxy.VehicleSetup.id)
        {
            RefreshVehicleStats();
        }
    }

    #endregion


    #region Rewards

    void OnProductPurchased(InAppProduct product)
    {
        // Products with UNIT_NULL are skipped entirely, with no screen and no grant. For other
        // units the screen is shown first; only cash and race tokens add anything.
        if(product.Units == "UNIT_NULL")
        {
            return;
        }

        ShowRewardScreen(product.TitleId, product.Units, product.Amount);

        if (product.Units == "UNIT_CASH")
        {
            IncrementCash(product.Amount);
        }
        else if (product.Units == "UNIT_RACE_TOKENS")
        {
            IncrementRaceTokens(product.Amount);
        }
    }

    void OnRewardCollected(Reward reward)
    {
        Debug.Log("PLAYER REWARD COLLECTED " + reward.Id);
        // Shown for every reward, including units that grant nothing here.
        ShowRewardScreen(reward.TitleId, reward.Units, reward.Amount);

        if (reward.Units == "UNIT_CASH")
        {
            IncrementCash(reward.Amount);
        }
        else if (reward.Units == "UNIT_RACE_TOKENS")
        {
            IncrementRaceTokens(reward.Amount);
        }
    }

    void OnInfiniteRaceTokensOwnedChanged(InAppProduct product, bool owned)
    {
        SetInfiniteRaceTokens(owned);
    }

    void OnRewardedAdComplete(RewardedAd rewardedAd)
    {
        bool rewarded = false;

        // Unlike purchases and rewards, the screen appears only when the unit was cash or tokens,
        // and only after the grant.
        if(rewardedAd.Units == "UNIT_CASH")
        {
            rewarded = true;
            IncrementCash(rewardedAd.Amount);
        }
        else if (rewardedAd.Units == "UNIT_RACE_TOKENS")
        {
            rewarded = true;
            IncrementRaceTokens(rewardedAd.Amount);
        }

        if (rewarded)
        {
            ShowRewardScreen(string.Empty, rewardedAd.Units, rewardedAd.Amount);
        }
    }

    void ShowRewardScreen(string itemId, string units, int amount)
    {
        string titleText = LocalizationManager.Localize("REWARD_LABEL");
        string bodyText = LocalizationManager.Localize("REWARD_MESSAGE");

        MessageBox messageBox = MessageBoxManager.Instance.ShowMessageBox(titleText, bodyText, null, MessageBoxManager.SweetAction, (result) =>
        {
            //this to ensure shop screen gets closed when user close the reward screen from a shop purchase
            StoreScreen.Instance.TryHide();
        });

        // Other unit types get a box with no amount set.
        if (units == "UNIT_CASH")
        {
            messageBox.SetCash(amount);
        }
        else if (units == "UNIT_RACE_TOKENS")
        {
            messageBox.SetRaceTokens(amount);
        }
    }

    #endregion

    public void SayInaneComment(System.Action callback)
    {
        // The speech alert needs a manager that is active and enabled plus a prefab; without them
        // the callback runs immediately so callers are never left waiting.
        if (_speechAlertManager != null && _speechAlertManager.isActiveAndEnabled && _speechAlertPrefab != null)
        {
            Vector3 position = _speechAlertManager.transform.localPosition;
            // Lifts the bubble to 0.5 above the vehicle collider's height.
            position.y = _vehiclePhysics.SetupInstance.boxCollider.size.y + 0.5f;
            _speechAlertManager.transform.localPosition = position;

            float displayDuration = 3.0f;

            // Unity's integer Random.Range excludes the upper bound, so this picks QUIP_1 to
            // QUIP_6.
            string commentId = "QUIP_" + UnityEngine.Random.Range(1, 7);
            string commentText = LocalizationManager.Localize(commentId);

            AlertInstance speechAlert = _speechAlertManager.CreateAlertInstance(_speechAlertPrefab.gameObject, commentText, null, null, displayDuration);
            // The caller's callback runs when the alert finishes hiding, about 3 seconds later.
            speechAlert.sigHideCompleted += callback;
        }
        else
        {
            // Strange case: there were occurances where the car left the screen before this was called, so the 
            // session manager was killed; as a result regardless of delay no callback was raised...
            if (callback != null)
            {
                callback();
            }
        }
    }

	void OnBoostBegin()
	{
		SFXManager.PlaySFX(boostActivateSFX);
	}

    void OnBoostChanged(VehiclePhysics vehiclePhysics, float boostAmount, float maxBoostAmount)
    {
        if(_vehiclePhysics == null)
        {
            return;
        }

        float boostMaxAmount = vehiclePhysics.StatsInstance.MaxBoostAmount;
        // Publishes boost as a 0..1 fraction of the vehicle's max.
        float ratio = Mathf.Clamp01(boostAmount / boostMaxAmount);

        Transient.SetFloat("PLAYER_BOOST_AMOUNT", ratio);
        Transient.SetBool("PLAYER_BOOST_ACTIVE", vehiclePhysics.BoostActive);

        float cycleColors = 0;

        // Cycle colours: 1 when the bar is exactly full, -1 while boost is active (overriding
        // full), otherwise 0.
        if(ratio == 1.0f)
        {
            cycleColors = 1.0f;
        }

        if (vehiclePhysics.BoostActive)
        {
            cycleColors = -1.0f;
        }

        Transient.SetFloat("PLAYER_BOOST_CYCLE_COLORS", cycleColors);
    }

    void OnMissileCooldownChanged(float progress)
    {
        Transient.SetFloat("PLAYER_MISSILE_AMOUNT", progress);
    }
    
    public void ShowMissileHUD(bool show)
    {
        Transient.SetBool("PLAYER_MISSILE_VISIBLE", show);
    }

    public void ShowBoostHUD(bool show)
    {
        Transient.SetBool("PLAYER_BOOST_VISIBLE", show);
    }

    public void DevOnly_NextCar()
    {
        // Steps to the next setup, wrapping to the first. If the current setup is not found,
        // FindIndex gives -1, which also lands on index 0.
        int index = VehicleManager.Instance.VehicleSetups.FindIndex(x => x == _vehicleProxy.VehicleSetup);
        index = (index + 1) % VehicleManager.Instance.VehicleSetups.Count;
        SetVehicle(VehicleManager.Instance.VehicleSetups[index]);

        // Tops cash up by one million whenever it is under one million.
        if(_cash < 1000000)
        {
            IncrementCash(1000000);
        }
    }
}
