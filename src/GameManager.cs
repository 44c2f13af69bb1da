/*
 * Runs the game's top-level flow. A GameState value sets the steering mode and the UI camera's
 * culling mask. A separate session value (tutorial, endless or race) is started and finished
 * through static signals that other systems listen to. Start wires up the player vehicle, pause,
 * screen, boost and camera events, and the first Update moves from Loading to Menu. Boost, crash
 * and takedown camera setups are stacked on a CameraFollow, and their show/hide callbacks change
 * the timeScale that Update copies into Time.timeScale each frame. LateUpdate shifts the world's
 * children whenever the player drifts too far from the world origin horizontally.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public class GameManager : BaseGameManager, IScriptReloadListener
{
    public enum GameState
    {
        None,
        Loading,
        Menu,
        Tutorial,
        RaceActive,
        EndlessActive
    }

    /// <summary>
    /// EnableControls turns each mode into two switches: the automatic RacerSteering component and
    /// the playerControls object.
    /// </summary>
    public enum SteeringMode
    {
        OttoSteer,      // Player steering switched off
        PartSteer,      // Both player and otto steering enabled
        ManualSteer     // Player steering switched on, otto steering switched off
    }

    /// <summary>
    /// Assigned in Awake. The last instance to wake replaces any earlier one, and Instance stays
    /// null until an Awake has run.
    /// </summary>
    protected static GameManager _instance;

    public static GameManager Instance { get { return _instance; } }

    public Camera mainCamera;
    public Camera uiCamera;
    PhysicsRaycaster _uiRaycaster;
    
    public Player player;
    /// <summary>
    /// _playerPhysics and _playerSteering are looked up on the player in UpdateComponentRefs.
    /// _playerProxy is spawned in Start and bound to _playerPhysics there.
    /// </summary>
    VehiclePhysics _playerPhysics;
    RacerSteering _playerSteering;
    VehicleProxy _playerProxy;

    public VehiclePhysics PlayerPhysics
    {
        get { return _playerPhysics; }
    }

    public VehicleProxy PlayerProxy
    {
        get { return _playerProxy; }
    }

    public Transform world;
    public Track track;
    
    /// <summary>
    /// Seconds left in the takedown camera hold. Update counts it down in unscaled time and calls
    /// OnTakedownEnd when it reaches zero; a value of zero means no hold is running.
    /// </summary>
    [SerializeField]
    float _takedownTimer;

    public CameraSetupInstance gameCamera;
    public CameraSetupInstance boostCamera;
    public CameraSetupInstance crashCamera;
    public CameraSetupInstance playerCrashCamera;
    /// <summary>
    /// Set when OnVehicleDamaged adds playerCrashCamera and cleared when OnVehicleDestroyed removes
    /// it, so the removal only happens after an add.
    /// </summary>
    bool _playerCrashCameraActive;

    [Header("Screens")]
    public GameObject playerControls;
    public UIScreen firstScreen; // displayed while the tutorial is not completed or in expo mode
    public UIScreen startScreen; // displayed after the tutorial
    [SerializeField]
    UIScreen _raceSelectScreen;
    public UIScreen hudScreen;
    public UIScreen pauseScreen;
    public UIScreen optionsScreen;

    [SerializeField]
    GameState _gameState;

    [Header("Events")]
    public Action<float> sigGameTick;

    SessionType _session;
    /// <summary>
    /// True from StartSession until FinishSessionIntro. While it is true, OnVehicleDamaged ignores
    /// crashes.
    /// </summary>
    bool _isSessionIntro;
    /// <summary>
    /// True only while FinishSession broadcasts sigSessionFinished. A StartSession call made by a
    /// listener during that broadcast is parked in _delayedSession and replayed afterwards.
    /// </summary>
    bool _isFinishingSession;
    SessionType _delayedSession;

    /// <summary>
    /// The current takedown victim, or null when there is none. It is handed to sigOnTakedownEnd
    /// and then cleared.
    /// </summary>
    VehiclePhysics _takedownVehicle;

    public Action<GameState> sigGameStateChanged;

    public static Action<SessionType> sigSessionStarted;
    public static Action<SessionType> sigSessionIntroFinished;
    public static Action<SessionType, SessionResult> sigSessionFinished;

    public Action<VehiclePhysics> sigOnTakedownBegin;
    public Action<VehiclePhysics> sigOnTakedownEnd;

    public Action sigCrashCameraShow;
    public Action sigCrashCameraShowComplete;
    public Action sigCrashCameraHide;
    public Action sigCrashCameraHideComplete;

    public Action sigPlayerRespawned;

    public Action<bool> sigExpoModeEnabled;

    /// <summary>
    /// _prePausedScreen, _prePauseUIVisibility and _prePauseControlsActive are captured when
    /// OnGamePause pauses and restored when it resumes.
    /// </summary>
    UIScreen _prePausedScreen;
    
    bool _expoModeEnabled = false;

    [SerializeField, HideInInspector] Camera _camera;
    [SerializeField, HideInInspector] CameraFollow _cameraFollow;
    [SerializeField] 
    UIVisibility _uiVisibility;
    
    UIVisibility _prePauseUIVisibility;
    
    /// <summary>
    /// Single-bit masks (1 shifted by the layer index), built in Awake and combined into
    /// uiCamera.cullingMask by SetUIVisibility.
    /// </summary>
    int _layerUI;
    int _layerHUDCanvasSpace;
    int _layerUITakedown;

    bool _prePauseControlsActive;

    /// <summary>
    /// Horizontal distance between world.position and the player; once exceeded,
    /// CheckForOriginDivergence shifts the world.
    /// </summary>
    public float divergenceLimit = 100;

    /// <summary>
    /// Copied into Time.timeScale on every unpaused Update. Takedown camera callbacks change it, so
    /// a change takes effect on the next frame.
    /// </summary>
    public float timeScale = 1;

    /// <summary>
    /// Used while the takedown camera is blending in or out. takedownTimeScale applies once it is
    /// fully shown.
    /// </summary>
    public float takedownTransitionTimeScale = 0.35f;

    public float takedownTimeScale = 0.35f;

    /// <summary>
    /// Length of the hold in real (unscaled) seconds, because the timer counts down with unscaled
    /// time.
    /// </summary>
    public float takedownDuration = 2;

    [SerializeField]
    float _crashBeginTransitionDuration = 0.6f;

    /// <summary>
    /// World units per second. Dividing the camera travel distance by it gives the takedown blend
    /// duration, which is never allowed below _takedownTransitionMinDuration.
    /// </summary>
    [SerializeField]
    float _takedownTransitionSpeed = 80;

    [SerializeField]
    float _takedownTransitionMinDuration = 0.6f;

    [SerializeField]
    float _boostBeginTransitionDuration = 0.1f;

    [SerializeField]
    float _boostEndTransitionDuration = 0.1f;

    /// <summary>
    /// Fraction of TopSpeed given as forward velocity after a respawn. For example, a TopSpeed of
    /// 40 gives a starting speed of 30.
    /// </summary>
    [SerializeField]
    float _vehicleRestartSpeed = 0.75f;

    /// <summary>
    /// Loaded from and saved to PrefsManager in Start. When false, takedowns skip the camera and
    /// end as soon as they begin.
    /// </summary>
    bool _useTakedownCameras = true;

    /// <summary>
    /// Particle buffer allocated once on first use so world shifts don't allocate each time. Its
    /// length of 2000 caps how many particles GetParticles copies out.
    /// </summary>
    ParticleSystem.Particle[] _particles;

    [SerializeField]
    TaskManager _taskManager = new TaskManager();

    public TaskManager TaskManager { get { return _taskManager; } }

    public SessionType Session { get { return _session; } }

    public bool IsSessionIntro { get { return _isSessionIntro; } }

    public bool ExpoModeEnabled { get { return _expoModeEnabled; } }

    /// <summary>
    /// InSession and InMenu are exact opposites and depend only on _session, not on _gameState.
    /// </summary>
    public bool InSession { get { return _session != SessionType.None; } }

    public bool InMenu { get { return _session == SessionType.None; } }

    /// <summary>
    /// Fills only the references that are still null, so repeated calls such as OnScriptReload keep
    /// existing ones. CameraFollow must sit on the main camera or one of its parents, and player
    /// must be assigned.
    /// </summary>
    protected void UpdateComponentRefs()
    {
        if (_camera == null)
        {
            _camera = Camera.main;
        }
        if (_cameraFollow == null)
        {
            _cameraFollow = _camera.GetComponentInParent<CameraFollow>();
        }
        if (_playerSteering == null)
        {
            _playerSteering = player.GetComponent<RacerSteering>();
        }
        if (_playerPhysics == null)
        {
            _playerPhysics = player.GetComponent<VehiclePhysics>();
        }
        if(_uiRaycaster == null && uiCamera != null)
        {
            _uiRaycaster = uiCamera.GetComponent<PhysicsRaycaster>();
        }
    }

    /// <summary>
    /// Registers the instance and the TaskManager singleton and initialises the TaskManager before
    /// other objects' Start methods run. Layer masks are built here so SetUIVisibility has them
    /// from Start onward.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        _instance = this;
        Singleton<TaskManager>.SetSingleton(_taskManager);
        _taskManager.Init();
        InitLayerMasks();
    }

    void InitLayerMasks()
    {
        _layerUI = 1 << LayerMask.NameToLayer("UI");
        _layerHUDCanvasSpace = 1 << LayerMask.NameToLayer("HUD - Canvas Space");
        _layerUITakedown = 1 << LayerMask.NameToLayer("UI - Takedown");
    }

    void Start()
    {
        // Loading has no branch in SetGameState, so this only records the state and broadcasts it;
        // controls and UI are left as they are.
        SetGameState(GameState.Loading);
        UpdateComponentRefs();

        PauseManager.sigGamePause += OnGamePause;
        PauseManager.sigSystemPause += OnSystemPause;
        UIScreenManager.Instance.sigScreenChanged += OnUIScreenChanged;
        RaceManager.sigPlayerFinished += OnPlayerFinishedRace;

        // Spawns the player's proxy at track distance 5 (world z = 5) and binds it to the player's
        // physics so VehicleManager tracks the player like any other vehicle.
        _playerProxy = VehicleManager.Instance.SpawnVehicle("Player");
        _playerProxy.name = "Player Proxy";
        _playerProxy.Distance = 5;
        _playerProxy.transform.position = new Vector3(0, 0, _playerProxy.Distance);
        _playerProxy.SetVehiclePhysics(_playerPhysics);

        // Boost and opponent-takedown events from the player's own physics drive the boost and
        // takedown camera changes.
        _playerPhysics.sigBoostBegin += OnBoostBegin;
        _playerPhysics.sigBoostEnd += OnBoostEnd;
        _playerPhysics.sigOpponentTakedown += OnTakedownBegin;

        _playerProxy.sigVehicleSetupChanged += OnPlayerVehicleSetupChanged;

        VehicleManager.Instance.ActivePhysics.Add(_playerPhysics);

        // crashCamera gets two sets of handlers: the generic crash camera ones (UI visibility and
        // re-broadcast) and the takedown ones (time scale and hold timer). playerCrashCamera gets
        // only the generic set, so a player crash does not slow time.
        crashCamera.sigShow += OnCrashCameraShow;
        crashCamera.sigShowCompleted += OnCrashCameraShowComplete;
        crashCamera.sigHide += OnCrashCameraHide;
        crashCamera.sigHideCompleted += OnCrashCameraHideComplete;

        crashCamera.sigShow += OnTakedownShow;
        crashCamera.sigShowCompleted += OnTakedownShowComplete;
        crashCamera.sigHide += OnTakedownHide;
        crashCamera.sigHideCompleted += OnTakedownHideComplete;

        playerCrashCamera.sigShow += OnCrashCameraShow;
        playerCrashCamera.sigShowCompleted += OnCrashCameraShowComplete;
        playerCrashCamera.sigHide += OnCrashCameraHide;
        playerCrashCamera.sigHideCompleted += OnCrashCameraHideComplete;

        // The base game camera sits at the bottom of the CameraFollow stack, with boost, crash and
        // screen setups added above it.
        AddCameraSetup(gameCamera, -1);
        VehicleManager.Instance.focusProxy = _playerProxy;

        // Reads the stored preference, using the current field value as the default, and writes it
        // back so the key exists before subscribing to changes.
        _useTakedownCameras = PrefsManager.GetBool("UseTakedownCameras", _useTakedownCameras);
        PrefsManager.SetBool("UseTakedownCameras", _useTakedownCameras);
        PrefsManager.AddChangedSignal("UseTakedownCameras", OnUseTakedownCamerasChanged);
        sigPlayerRespawned += OnPlayerRespawned;
        sigExpoModeEnabled += OnExpoModeEnabled;
    }

    /// <summary>
    /// Re-reads the preference on each change. OnTakedownBegin and OnTakedownEnd each check
    /// whatever value is current when they run.
    /// </summary>
    void OnUseTakedownCamerasChanged(string key)
    {
        _useTakedownCameras = PrefsManager.GetBool("UseTakedownCameras", false);
    }

    /// <summary>
    /// Non-serialized references such as _playerSteering and _playerPhysics are lost on an editor
    /// script reload, so they are looked up again.
    /// </summary>
    public void OnScriptReload()
    {
        UpdateComponentRefs();
    }
    bool _firstUpdate = true;
    void Update()
    {
        // Deferred to the first Update so the Start methods of scene objects, including the
        // subscriptions made in this class's Start, have run before the state becomes Menu and the
        // home screen opens.
        if (_firstUpdate)
        {
            _firstUpdate = false;
            SetGameState(GameState.Menu);
            OpenHomeScreen();
            SetGameInitialised();
        }
        
        // While paused, time is frozen and the rest of the frame is skipped: no game tick, no
        // takedown countdown and no crash camera check.
        if(PauseManager.IsPaused)
        {
            Time.timeScale = 0;
            return;
        }
        else
        {
            Time.timeScale = timeScale;
        }


        float deltaTime = Time.deltaTime;
        if(sigGameTick != null)
        {
            // Listeners receive the scaled delta, so their updates slow down with a takedown's
            // reduced timeScale.
            sigGameTick(deltaTime);
        }
		
        // Example: with takedownDuration 2 and takedownTimeScale 0.35, the hold lasts 2 real
        // seconds, which is about 0.7 seconds of game time.
        if(_takedownTimer > 0)
        {
            _takedownTimer -= Time.unscaledDeltaTime;
            if(_takedownTimer <= 0)
            {
                _takedownTimer = 0;
                OnTakedownEnd();
            }
        }
        
        HackyCrashCameraCheck();
    }
    
    /// <summary>
    /// If the crash camera is the active transition but its target is missing or inactive, removes
    /// the setup with zero blend and ends the takedown. OnTakedownEnd then calls RemoveCameraSetup
    /// on it a second time with a distance-based duration.
    /// </summary>
    void HackyCrashCameraCheck()
    {
        SetupTransition activeTransition = _cameraFollow.GetActiveTransition();
        if(activeTransition != null && activeTransition.setup == crashCamera)
        {
            if(crashCamera.target == null || !crashCamera.target.gameObject.activeSelf)
            {
                Debug.LogError("TRYING TO REMOVE CRASH CAMERA WITH INACTIVE TARGET");
                _cameraFollow.RemoveSetup(crashCamera, 0);
                OnTakedownEnd();
            }
        }
    }
    
    /// <summary>
    /// Camera heights follow the vehicle's collision half-height. For example, extents.y of 0.6
    /// puts the game camera offset at 0.6 and the boost camera offset at 0.45.
    /// </summary>
    void OnPlayerVehicleSetupChanged(VehicleProxy proxy, VehicleSetup setup)
    {
        gameCamera.setup.offsetPosition.y = setup.collisionBounds.extents.y;
        boostCamera.setup.offsetPosition.y = setup.collisionBounds.extents.y - 0.15f;
    }

    void LateUpdate()
    {
        CheckForOriginDivergence();
    }
    
    /// <summary>
    /// Does nothing when the visibility is unchanged. Intro has no culling branch, so the previous
    /// mask stays in place while the vehicle HUD flag is still set to true.
    /// </summary>
    public void SetUIVisibility(UIVisibility visibility)
    {
        if(_uiVisibility != visibility) 
        {
            _uiVisibility = visibility;
            if(visibility == UIVisibility.Game)
            {
                uiCamera.cullingMask = _layerUI | _layerHUDCanvasSpace;
            }
            else if(visibility == UIVisibility.Takedown)
            {
                uiCamera.cullingMask = _layerUITakedown;
            }
            else if(visibility == UIVisibility.Menu)
            {
                uiCamera.cullingMask = _layerUI;
            }

            // The vehicle HUD flag is true only for Intro and Game visibility.
            Transient.SetBool("VEHICLE_HUD_ENABLED", visibility == UIVisibility.Intro || visibility == UIVisibility.Game);
        }
    }
    
    /// <summary>
    /// Does not change GameState; OnStartTutorial sets it itself. If a session is still being
    /// finished, only the latest requested session is kept and started once FinishSession's
    /// broadcast ends.
    /// </summary>
    public void StartSession(SessionType session)
    {
        if(_isFinishingSession)
        {
            _delayedSession = session;
            return;
        }

        Debug.Log("Session Started - "+session);
        _session = session;
        _isSessionIntro = true;

        if(_playerPhysics.IsDamaged)
        {
            // Respawns a damaged player at its current track position with health reset, so the
            // session begins with an intact vehicle.
            Instance.OnVehicleOutOfBounds(_playerPhysics, true);
        }
        
        SFXManager.Instance.DuckGameSounds(false);

        if(sigSessionStarted != null)
        {
            sigSessionStarted(_session);
        }
    }
    
    /// <summary>
    /// Only the first call after StartSession fires sigSessionIntroFinished; later calls do nothing
    /// until the next session starts.
    /// </summary>
    public void FinishSessionIntro()
    {
        if(_isSessionIntro)
        {
            _isSessionIntro = false;
            if(sigSessionIntroFinished != null)
            {
                sigSessionIntroFinished(_session);
            }
        }
    }
    
    /// <summary>
    /// Order matters: the intro is closed while _session is still set, then _session is cleared
    /// before sigSessionFinished so listeners already see InMenu. A deferred session starts only
    /// after the finishing flag is cleared, and the state is set to Menu last.
    /// </summary>
    public void FinishSession(SessionResult sessionResult)
    {
        Debug.Log("Session Finished - "+_session+" result="+sessionResult);

        if(_isSessionIntro)
        {
            FinishSessionIntro();
        }

        _isFinishingSession = true;
        // Kept so listeners are told which session ended even though the field is already None.
        SessionType session = _session;
        _session = SessionType.None;

        SFXManager.Instance.DuckGameSounds(true);

        if(sigSessionFinished != null)
        {
            sigSessionFinished(session, sessionResult);
        }

        _isFinishingSession = false;

        if(_delayedSession != SessionType.None)
        {
            StartSession(_delayedSession);
            _delayedSession = SessionType.None;
        }

        Instance.SetGameState(GameState.Menu);
    }
    
    /// <summary>
    /// Only the ACTION_1 response resumes a paused game and returns to the menu. Any other response
    /// leaves the session as it is.
    /// </summary>
    public void OnQuitSession()
    {
        string title = LocalizationManager.Localize("QUIT_ASK_TITLE");
        string desc = LocalizationManager.Localize("QUIT_ASK_DESC");

        MessageBoxManager.Instance.ShowMessageBox(title, desc, null, MessageBoxManager.YesNoActions, delegate(string action)
        {
            if(action == "ACTION_1")
            {
                if(PauseManager.IsGamePaused)
                {
                    PauseManager.Instance.ResumeGame();
                }

                OpenLastSessionMenu();
            }
        });
    }

    public void OnOptionsReset()
    {
        String title = LocalizationManager.Localize("RESET_ASK_TITLE");
        String desc = LocalizationManager.Localize("RESET_ASK_DESC");        
        // After confirmation, resets stats, achievements, vehicles, the player, purchases and
        // races in that order. The callback reuses the captured title and desc variables for the
        // success message.
        MessageBoxManager.Instance.ShowMessageBox(title, desc, null, MessageBoxManager.YesNoActions, delegate(string action)
        {
            if(action == "ACTION_1")
            {
                StatsManager.Instance.ResetLifetimeStats();
                SocialManager.Instance.ResetAllAchievements();
                VehicleManager.Instance.ResetAll();
                player.ResetToDefaults();
                InAppPurchaseManager.Instance.ResetPurchases();
                RaceManager.Instance.ResetAll();

                title = LocalizationManager.Localize("RESET_SUCCESS_TITLE");
                desc = LocalizationManager.Localize("RESET_SUCCESS_DESC");        
                MessageBoxManager.Instance.ShowMessageBox(title, desc, null, MessageBoxManager.OkAction, null);
            }
        });
    }

    /// <summary>
    /// The first three calls only decrement the counter, and the fourth opens the prompt (3, 2, 1,
    /// 0, then the prompt). The counter is never restored, so every later call prompts straight
    /// away.
    /// </summary>
    int _expoCheckCount = 3;
    public void OnOptionsExpoMode()
    {
        if(_expoCheckCount > 0)
        {
            _expoCheckCount--;
            return;
        }

        string title = LocalizationManager.Localize("EXPO_MODE_ASK_TITLE");
        string desc = LocalizationManager.Localize("EXPO_MODE_ASK_DESC");

        MessageBoxManager.Instance.ShowMessageBox(title, desc, null, MessageBoxManager.YesNoActions, delegate(string action)
        {
            // Any response other than ACTION_1 passes false, so declining the prompt turns expo
            // mode off if it was on.
            EnableExpoMode((action == "ACTION_1"));
        });
    }

    /// <summary>
    /// Does nothing when the mode is unchanged. Otherwise it writes both the Transient and the
    /// persisted flag and broadcasts; OnExpoModeEnabled, subscribed in Start, then shows the
    /// matching message box.
    /// </summary>
    public void EnableExpoMode(bool enable)
    {
        if(_expoModeEnabled != enable)
        {
            _expoModeEnabled = enable;
            
            Transient.SetBool("EXPO_MODE", _expoModeEnabled);
            PrefsManager.SetBool("EXPO_MODE", _expoModeEnabled);

            if(sigExpoModeEnabled != null)
            {
                sigExpoModeEnabled(enable);
            }
        }
    }

    void OnExpoModeEnabled(bool enable)
    {
        String title;
        String desc;

        if(enable)
        {
            title = LocalizationManager.Localize("EXPO_MODE_ENABLED_TITLE");
            desc = LocalizationManager.Localize("EXPO_MODE_ENABLED_DESC");
        }
        else
        {
            title = LocalizationManager.Localize("EXPO_MODE_DISABLED_TITLE");
            desc = LocalizationManager.Localize("EXPO_MODE_DISABLED_DESC");
        }

        MessageBoxManager.Instance.ShowMessageBox(title, desc, null, MessageBoxManager.OkAction, null);
    }

    /// <summary>
    /// StartSession runs first so the session exists before the Tutorial state switches to manual
    /// steering. OnStartEndless only starts the session and leaves the state unchanged.
    /// </summary>
    public void OnStartTutorial()
    {
        StartSession(SessionType.Tutorial);
        SetGameState(GameState.Tutorial);
    }

    public void OnStartEndless()
    {
        StartSession(SessionType.Endless);
    }

    public void OnFinshEndless()
    {
        FinishEndlessSession();
    }

    void FinishEndlessSession()
    {
        FinishSession(SessionResult.Completed);
    }

    /// <summary>
    /// The lock check comes before SpendRaceTokens, so no token is spent on a locked race. Each
    /// failure path opens the store with a different flag.
    /// </summary>
    public void OnStartRace()
    {
        if(Transient.GetBool("RACE_LOCKED", false))
        {
            List<string> flags = new List<string>();
            flags.Add("LockedRaces");
            StoreScreen.Instance.ShowWithFlags(flags);
        }
        else if(player.SpendRaceTokens(1))
        {
            StartSession(SessionType.Race);
        }
        else
        {
            List<string> flags = new List<string>();
            flags.Add("RaceTokens");
            StoreScreen.Instance.ShowWithFlags(flags);
        }
    }

    /// <summary>
    /// The race only advances when tokens are available. With none, the current race is kept and
    /// OnStartRace chooses between the store and starting.
    /// </summary>
    public void OnStartNextRace()
    {
        if(player.RaceTokens > 0)
        {
            RaceManager.Instance.MoveToNextRace();
            OnStartRace();
        }
        else
        {
            OnStartRace();
        }
    }
    
    /// <summary>
    /// Any sigPlayerFinished event ends the session as Completed; the competitor argument is not
    /// used.
    /// </summary>
    void OnPlayerFinishedRace(RaceCompetitor competitor)
    {
        FinishSession(SessionResult.Completed);
    }

    /// <summary>
    /// Calls GetComponent on every use instead of returning the cached _playerPhysics.
    /// </summary>
    public VehiclePhysics GetPlayerVehicle()
    {
        return player.GetComponent<VehiclePhysics>();
    }

    /// <summary>
    /// Setting the current state again logs an error and returns without broadcasting. Loading and
    /// None have no branch, so they leave controls and UI visibility unchanged.
    /// </summary>
    public void SetGameState(GameState state)
    {
        if(_gameState == state)
        {
            Debug.LogError("SetGameState state already is "+state);
            return;
        }
        
        _gameState = state;
        
        if(state == GameState.Menu)
        {
            EnableControls(SteeringMode.OttoSteer);
            SetUIVisibility(UIVisibility.Menu);
        }
        else if(state == GameState.Tutorial)
        {
            EnableControls(SteeringMode.ManualSteer);
        }
        else if(state == GameState.RaceActive || state == GameState.EndlessActive)
        {
            EnableControls(SteeringMode.ManualSteer);
        }

        if(sigGameStateChanged != null)
        {
            sigGameStateChanged(_gameState);
        }
    }
    
    /// <summary>
    /// OttoSteer turns automatic steering on and hides the controls. PartSteer turns both on.
    /// ManualSteer turns automatic steering off and shows the controls. _playerSteering can still
    /// be null before UpdateComponentRefs, but playerControls must be assigned.
    /// </summary>
    public void EnableControls(SteeringMode steeringMode)
    {
        if(_playerSteering != null)
        {
            _playerSteering.SetActive(steeringMode != SteeringMode.ManualSteer);
        }

        playerControls.SetActive(steeringMode != SteeringMode.OttoSteer);
    }
    
    public void OpenLastSessionMenu()
    {
        // Read before sigQuitToMenu and FinishSession run, so listeners that change the tutorial
        // don't alter which screen opens.
        bool tutorialIsActive = TutorialManager.Instance.IsActive;

        if(sigQuitToMenu != null)
        {
            sigQuitToMenu();
        }

        if(InSession)
        {
            FinishSession(SessionResult.Cancelled);
        }
        
        if(_gameState != GameState.Menu)
        {
            SetGameState(GameState.Menu);
        }

        if (tutorialIsActive)
        {
            OpenHomeScreen();
        }
        else
        {
            OpenRaceSelectScreen();
        }
    }

    public void OpenHomeScreen()
    {
        bool useTransitionScreen = !TutorialManager.Instance.IsCompleted || _expoModeEnabled;
        UIScreenManager uiScreenManager = UIScreenManager.Instance;
        
        // Clearing the history stops back navigation from leading into screens from before the
        // home screen.
        uiScreenManager.ClearPrevScreens();

        if(useTransitionScreen)
        {
            uiScreenManager.SetScreen(firstScreen);
        }
        else
        {
            uiScreenManager.SetScreen(startScreen);
        }
    }

    public void OpenRaceSelectScreen()
    {
        UIScreenManager.Instance.SetScreen(_raceSelectScreen);
    }

    public void CloseGarageScreen()
    {
        UIScreen prevScreen = UIScreenManager.Instance.PrevScreen;
        
        // When the garage was entered from a home screen, it goes back; otherwise it opens race
        // select instead of using the history.
        if(prevScreen == firstScreen || prevScreen == startScreen)
        {
            UIScreenManager.Instance.BackToPrevScreen();
        }
        else // coming from race select screen
        {
            OpenRaceSelectScreen();
        }
    }
    
    public void ExitRaceMode()
    {
        if(_expoModeEnabled) 
        {
            OpenHomeScreen();
        } else {
            OpenRaceSelectScreen();
        }
    }
    
    /// <summary>
    /// Pausing records the screen, the UI visibility (before forcing Menu) and whether the controls
    /// were active. Resuming restores them, and the screen change fires OnUIScreenChanged, which
    /// swaps the screen's camera setups back.
    /// </summary>
    void OnGamePause(bool pause)
    {
        if(pause)
        {
            Time.timeScale = 0;
            
            _prePausedScreen = UIScreenManager.Instance.Screen;
            _prePauseUIVisibility = _uiVisibility;
            _prePauseControlsActive = playerControls.activeSelf;
            
            UIScreenManager.Instance.SetScreen(pauseScreen);
            SetUIVisibility(UIVisibility.Menu);
            playerControls.SetActive(false);
        }
        else
        {
            Time.timeScale = timeScale;
            
            UIScreenManager.Instance.SetScreen(_prePausedScreen);
            playerControls.SetActive(_prePauseControlsActive);
            SetUIVisibility(_prePauseUIVisibility);
        }
    }

    /// <summary>
    /// During an active race or endless run, a system pause triggers the full game pause with its
    /// pause screen; elsewhere it only freezes time. A VideoAd pause is never treated as in-race.
    /// On resume, time is restored only outside a race, so a race stays on the pause screen until
    /// the player resumes.
    /// </summary>
    void OnSystemPause(bool pause, string type)
    {
        bool inRace = (_gameState == GameState.RaceActive || _gameState == GameState.EndlessActive);

        // don't pause during video ad
        if(type == "VideoAd")
        {
            inRace = false;
        }
        
        if(pause && !PauseManager.IsGamePaused)
        {
            if(inRace)
            {
                PauseManager.Instance.PauseGame();
            }
            else
            {
                Time.timeScale = 0;
            }
        }
        else if(!pause && !PauseManager.IsGamePaused && !inRace)
        {
            Time.timeScale = timeScale;
        }
    }

    /// <summary>
    /// Example: world at (0,0,0) and player at (0,3,150) give a divergence of (0,0,-150). Its
    /// magnitude 150 exceeds 100, so every child moves 150 back along z. The y axis is ignored.
    /// </summary>
    void CheckForOriginDivergence()
    {   
        if (player == null || world == null) return;

        var expectedPosition = world.position;
        expectedPosition.y = 0;

        var playerPosition = player.transform.position;
        playerPosition.y = 0;

        var divergence = expectedPosition - playerPosition;

        if (divergence.magnitude > divergenceLimit)
        {
            for (int i = 0; i < world.childCount; i ++)
            {
                var child = world.GetChild(i);

                RelocateDeviatedChild(child, divergence);
            }
        }
    }

    /// <summary>
    /// Moves the child, then tells its interpolators, world-space particles, tracks and camera
    /// follows about the same offset so their stored positions stay consistent. Interpolators are
    /// read from the child only; the rest come from the whole hierarchy.
    /// </summary>
    void RelocateDeviatedChild(Transform child, Vector3 divergence)
    {
        child.position += divergence;

        child.GetComponents(_interps);
        for (int i = 0; i < _interps.Count; i ++)
        {
            _interps[i].OnTranslate(divergence);
        }
        _interps.Clear();

        child.GetComponentsInChildren(_particleSystems);
        for (int i = 0; i < _particleSystems.Count; i ++)
        {
            TranslateWorldParticles(_particleSystems[i], divergence);
        }
        _particleSystems.Clear();

        child.GetComponentsInChildren(_tracks);
        for (int i = 0; i < _tracks.Count; i ++)
        {
            _tracks[i].OnTranslate(divergence);
        }
        _tracks.Clear();

        child.GetComponentsInChildren(_follows);
        for (int i = 0; i < _follows.Count; i ++)
        {
            _follows[i].OnTranslate(divergence);
        }
        _follows.Clear();
    }

    /// <summary>
    /// Local-space particles move with their transform, so only world-space systems need their
    /// particles shifted by hand.
    /// </summary>
    public void TranslateWorldParticles(ParticleSystem ps, Vector3 delta)
    {
        if (ps.simulationSpace != ParticleSystemSimulationSpace.World)
        {
            return;
        }

        if (_particles == null)
        {
            _particles = new ParticleSystem.Particle[2000];
        }

        int count = ps.GetParticles(_particles);
        for (int i = 0; i < count; i ++)
        {
            _particles[i].position += delta;
        }
        ps.SetParticles(_particles, count);
    }
    
    /// <summary>
    /// Scratch lists filled and cleared by RelocateDeviatedChild so repeated shifts reuse them.
    /// </summary>
    readonly List<FixedUpdateInterpolation> _interps = new List<FixedUpdateInterpolation>();
    readonly List<ParticleSystem> _particleSystems = new List<ParticleSystem>();
    readonly List<Track> _tracks = new List<Track>();
    readonly List<CameraFollow> _follows = new List<CameraFollow>();

    /// <summary>
    /// Does nothing when the track has no sections. If the vehicle has no proxy, its position is
    /// left alone, but it is still reinitialised and given the restart velocity.
    /// </summary>
    public void OnVehicleOutOfBounds(VehiclePhysics vehiclePhysics, bool resetHealth)
    {
        if (track.SectionInstances.Count > 0)
        {
            float outOfBoundsAmount = -20;
            var proxy = VehicleManager.Instance.GetVehicleProxy(vehiclePhysics);
            if (proxy != null)
            {
                TrackPosition trackPosition = proxy.TrackPosition;
                Vector3 newPosition = Vector3.zero;
                // A nonzero lane places and orients the vehicle by lane. Lane 0 converts the track
                // position directly. Both paths pass -20 as the offset argument.
                if (proxy.Lane != 0)
                {
                    newPosition = track.GetLanePosition(trackPosition.distance, proxy.Lane, outOfBoundsAmount);
                    vehiclePhysics.transform.forward = track.GetLaneForward(trackPosition.distance, proxy.Lane);
                }
                else
                {
                    newPosition = track.TrackToWorldPosition(trackPosition, outOfBoundsAmount);
                    vehiclePhysics.transform.forward = track.TrackToWorldForward(trackPosition, outOfBoundsAmount);
                }

                // hacky raycast to the ground to fix height
                Ray groundRay = new Ray(newPosition + Vector3.up * 10f, -Vector3.up * 20);
                // Ray normalises its direction, and Raycast with no distance argument has no
                // length limit, so the first hit below a point 10 units up sets the height. With
                // no hit, the track height is kept.
                RaycastHit hit = new RaycastHit();
                if (Physics.Raycast(groundRay, out hit))
                {
                    newPosition.y = hit.point.y;
                }

                vehiclePhysics.transform.position = newPosition;
            }
            vehiclePhysics.Reinit(resetHealth);
            vehiclePhysics.Rigidbody.velocity = vehiclePhysics.transform.forward * vehiclePhysics.TopSpeed * _vehicleRestartSpeed;
            
            if(proxy == _playerProxy)
            {
                // Only the player's respawn snaps the game camera and clears space around it.
                gameCamera.nextUpdateImmediate = true;
                
                // push nearby racers away from the respawn position along the track
                List<VehiclePhysics> vehicles = new List<VehiclePhysics>();
                // Vehicles within 10 units are moved 10 units along the track: forward if they are
                // ahead of the player or at the same distance, backward if they are behind.
                vehicles.Clear();
                VehicleManager.Instance.FindVehiclesNearPosition(vehiclePhysics.transform.position, 10, vehicles);
                for(int i=0; i<vehicles.Count; ++i)
                {
                    if(vehicles[i] == vehiclePhysics)
                    {
                        continue;
                    }
                    
                    VehicleProxy proxyAhead = VehicleManager.Instance.GetVehicleProxy(vehicles[i]);
                    Vector3 direction = track.TrackToWorldForward(proxyAhead.TrackPosition, 0);
                    if(proxyAhead.TrackPosition.distance < proxy.TrackPosition.distance)
                    {
                        direction = -direction;
                    }

                    vehicles[i].Rigidbody.MovePosition(vehicles[i].Rigidbody.position + direction * 10);
                }

                if (sigPlayerRespawned != null)
                {
                    sigPlayerRespawned();
                }
            }
        }
    }

    /// <summary>
    /// Restores the game HUD after a respawn only during a session.
    /// </summary>
    void OnPlayerRespawned()
    {
        if (InSession)
        {
            SetUIVisibility(UIVisibility.Game);
            player.ShowMissileHUD(true);
            player.ShowBoostHUD(true);
        }
    }

    /// <summary>
    /// Passes the duration straight to CameraFollow; -1 is the default used throughout this class.
    /// </summary>
    public void AddCameraSetup(CameraSetupInstance setup, float interpDuration = -1)
    {
        _cameraFollow.AddSetup(setup, interpDuration);
    }
    
    public void RemoveCameraSetup(CameraSetupInstance setup, float interpDuration = -1)
    {
        _cameraFollow.RemoveSetup(setup, interpDuration);
    }
    
    /// <summary>
    /// A screen can carry a CameraSetupInstance, so the camera view changes together with the
    /// screen.
    /// </summary>
    void OnUIScreenChanged(UIScreen screen, UIScreen prevScreen)
    {
        if(prevScreen != null)
        {
            CameraSetupInstance setup = prevScreen.GetComponent<CameraSetupInstance>();
            if(setup != null)
            {
                RemoveCameraSetup(setup);
            }
        }
        if(screen != null)
        {
            CameraSetupInstance setup = screen.GetComponent<CameraSetupInstance>();
            if(setup != null)
            {
                AddCameraSetup(setup);
            }
        }
    }
    
    /// <summary>
    /// Reuses the single crashCamera. Only a new target triggers a retarget, an immediate cut and a
    /// random yaw between 0 and 360; the same target keeps its current angle.
    /// </summary>
    CameraSetupInstance NextCrashCamera(VehiclePhysics vehicle)
    {
        if(crashCamera.target != vehicle.transform)
        {
            crashCamera.target = vehicle.transform;
            crashCamera.targetRigidbody = vehicle.GetComponent<Rigidbody>();
            crashCamera.nextUpdateImmediate = true;
            crashCamera.setup.rotation.y = UnityEngine.Random.value * 360;
        }

        return crashCamera;
    }

    /// <summary>
    /// Crashes in the menu or during an intro are ignored, and only the player's crash adds the
    /// player crash camera.
    /// </summary>
    public void OnVehicleDamaged(VehiclePhysics vehicle)
    {
        if (InMenu || IsSessionIntro)
        {
            return;
        }

        VehicleProxy proxy = VehicleManager.Instance.GetVehicleProxy(vehicle);
        if(proxy != null && proxy == _playerProxy)
        {
            Debug.Log("PLAYER CRASHED");
            AddCameraSetup(playerCrashCamera, _crashBeginTransitionDuration);
            _playerCrashCameraActive = true;
        }
    }

    /// <summary>
    /// The player crash camera is removed with zero blend as soon as the player's vehicle is
    /// destroyed.
    /// </summary>
    public void OnVehicleDestroyed(VehiclePhysics vehicle)
    {
        if(vehicle == _playerPhysics)
        {
            if(_playerCrashCameraActive)
            {
                RemoveCameraSetup(playerCrashCamera, 0);
                _playerCrashCameraActive = false;
            }
        }
    }

    /// <summary>
    /// Example: 40 units away at speed 80 gives 0.5 seconds, raised to the 0.6 minimum; 120 units
    /// away gives 1.5 seconds.
    /// </summary>
    float CalculateTakedownTransitionDuration(Vector3 targetPosition)
    {
        float distance = (player.transform.position - targetPosition).magnitude;
        float duration = Mathf.Max(distance / _takedownTransitionSpeed, _takedownTransitionMinDuration);
        return duration;
    }

    /// <summary>
    /// Any earlier takedown ends first. A victim outside the BotRacer layer returns before
    /// _takedownVehicle is set, so no signal fires. When takedown cameras are off, the begin signal
    /// fires and OnTakedownEnd follows immediately.
    /// </summary>
    public void OnTakedownBegin(VehiclePhysics vehiclePhysics)
    {
        Debug.Log("OnTakedownBegin");
        if(_takedownVehicle != null)
        {   
            OnTakedownEnd();
            _takedownVehicle = null;
        }

        int botLayer = LayerMask.NameToLayer("BotRacer");
        bool botLayerVictim = vehiclePhysics.gameObject.layer == botLayer;

        if(!botLayerVictim)
        {
            // No camera transition for takedowns of non-bot vehicles
            return;
        }
            
        if(_useTakedownCameras)
        {
            CameraSetupInstance crashCamera = NextCrashCamera(vehiclePhysics);
            SetupTransition activeTransition = _cameraFollow.GetActiveTransition();
            // If the crash camera is already the active transition, only the hold timer is
            // refreshed and the steering mode stays as it is.
            if(activeTransition == null || activeTransition.setup != crashCamera)
            {
                float interp = CalculateTakedownTransitionDuration(vehiclePhysics.transform.position);
                AddCameraSetup(crashCamera, interp);
                EnableControls(SteeringMode.PartSteer);
            }
            else {
                // Extend camera if already showing another one
                _takedownTimer = takedownDuration;
            }
        }

        _takedownVehicle = vehiclePhysics;
        if(sigOnTakedownBegin != null)
        {
            sigOnTakedownBegin(vehiclePhysics);
        }
        
        if(!_useTakedownCameras)
        {
            OnTakedownEnd();
        }
    }
    
    /// <summary>
    /// The blend-out duration is based on the distance from the player to the crash camera. The
    /// victim is passed to listeners before being cleared.
    /// </summary>
    public void OnTakedownEnd()
    {
        Debug.Log("OnTakedownEnd");
        if(_useTakedownCameras)
        {
            float interp = CalculateTakedownTransitionDuration(crashCamera.Position);
            RemoveCameraSetup(crashCamera, interp);
        }

        if(sigOnTakedownEnd != null) 
        {
            sigOnTakedownEnd(_takedownVehicle);
        }
        _takedownVehicle = null;
    }
    
    /// <summary>
    /// Sequence: show sets the transition time scale; show complete sets the takedown scale and
    /// starts the hold; the hold ending calls OnTakedownEnd, which removes the camera; hide returns
    /// to the transition scale and stops the timer; hide complete clears the target and sets the
    /// scale to 1.
    /// </summary>
    void OnTakedownShow()
    {
        Debug.Log("OnTakedownShow");
        timeScale = takedownTransitionTimeScale;
    }
    
    void OnTakedownShowComplete()
    {
        Debug.Log("OnTakedownShowComplete");
        timeScale = takedownTimeScale;
        _takedownTimer = takedownDuration;
    }
    
    void OnTakedownHide()
    {
        Debug.Log("OnTakedownHide");
        timeScale = takedownTransitionTimeScale;
        _takedownTimer = 0;
    }
    
    void OnTakedownHideComplete()
    {
        Debug.Log("OnTakedownHideComplete");
        crashCamera.target = null;
        crashCamera.targetRigidbody = null;
        timeScale = 1;
        
        // Manual steering is restored only during a session, so a takedown finishing in the menu
        // leaves the controls alone.
        if(InSession)
        {
            EnableControls(SteeringMode.ManualSteer);
        }
    }

    /// <summary>
    /// Switches the UI camera to the takedown layer, then re-broadcasts. The other three crash
    /// camera handlers only re-broadcast.
    /// </summary>
    void OnCrashCameraShow()
    {
        Debug.Log("OnCrashCameraShow");
        SetUIVisibility(UIVisibility.Takedown);
        if(sigCrashCameraShow != null) sigCrashCameraShow();
    }
    
    void OnCrashCameraShowComplete()
    {                
        Debug.Log("OnCrashCameraShowComplete");
        if(sigCrashCameraShowComplete != null) sigCrashCameraShowComplete();
    }
    
    void OnCrashCameraHide()
    {
        Debug.Log("OnCrashCameraHide");
        if(sigCrashCameraHide != null) sigCrashCameraHide();
    }
    
    void OnCrashCameraHideComplete()
    {
        Debug.Log("OnCrashCameraHideComplete");
        if(sigCrashCameraHideComplete != null) sigCrashCameraHideComplete();
    }
    
    
    /// <summary>
    /// No boost camera is added in the menu, while OnBoostEnd removes it in any state.
    /// </summary>
    public void OnBoostBegin()
    {
        if(this.InMenu)
        {
            return;
        }
        AddCameraSetup(boostCamera, _boostBeginTransitionDuration);
    }
    
    public void OnBoostEnd()
    {
        RemoveCameraSetup(boostCamera, _boostEndTransitionDuration);
    }

    public void ToggleCloudSave()
    {
        // Flips CloudManager's current enabled state.
        CloudManager.SetEnabled(!CloudManager.Enabled);
    }
}
