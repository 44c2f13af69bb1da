/*
 * Runs the race mode: it parses race definitions from a CSV asset, tracks the selected race, and
 * drives each race session from setup to results. A session goes from OnSessionStarted to the
 * interstitial, where the track is built and rivals are spawned. The interstitial hides, the
 * player comment plays and the intro screen shows. The start-line trigger hides the intro, which
 * makes the race active, and the session finish leads to OnSessionFinished. While active, Update
 * ranks competitors every frame by distance, and results, unlocks and achievements read those
 * ranks. UI state is published through Transient keys, and the last started race id persists
 * through PrefsManager.
 */
using UnityEngine;
using System.Collections.Generic;

public class RaceManager : SingletonBehaviour<RaceManager> 
{
	[SerializeField]
	TextAsset _csvRaces;


	#region Events

	/// <summary>
	/// Raised by SetRace only when the selected id actually changes.
	/// </summary>
	static public System.Action<Race> sigRaceChanged;
	static public System.Action<VehicleProxy> sigPlayerStarted;			// When the player crosses the start line. VehicleProxy is player vehicle.
	static public System.Action<RaceCompetitor> sigPlayerFinished;		// When the player has finished the race. RaceCompetitor is player's competitor.
	static public System.Action<Race, int, Race.MissionState> sigRaceFinished;			// When the race is finally over. Race is the Race that was played, int is the player's finishing position, Race.MissionState state of the mission (if enabled.)
	static public System.Action<string> sigWorldLockedCriteriaChanged;	// When the completion criteria for a world unlocking has changed. The string is the name of the world that can be unlocked by playing these races.
	/// <summary>
	/// Raised by ActivateRaceTrigger for the player's vehicle only; RaceManager subscribes its own
	/// OnRaceTrigger to it in Awake.
	/// </summary>
	static public System.Action<VehicleProxy, RaceTriggerType> sigRaceTrigger;

	#endregion
	#region Variables

	/// <summary>
	/// SpawnCompetitors lerps this with _maxStartSpacing by race difficulty to place the nearest
	/// bot: difficulty 0 puts it 100 ahead, 1 puts it 200 ahead with these defaults.
	/// </summary>
	[SerializeField]
	[Tooltip("Distance (in meters, not world units) between player's starting position and closest competitor.")]
	float _minStartSpacing = 100;			// Distance between player and first racer.
	[SerializeField]
	[Tooltip("Distance (in meters, not world units) between player's starting position and furthest back competitor.")]
	float _maxStartSpacing = 200;			// Distance between player and furthest racer.

	[Tooltip("The distance between each racer is blended over the racer position range by the 'race difficulty' value. This sets the minimum distance between racers.")]
	[SerializeField]
	float _minNextRacerSpacing = 100;		// Minimum distance between each racer. This is blended again by the difficulty value to get the actual distance between racers.
	[SerializeField]
	float _maxNextRacerSpacing = 200;		// Maximum distance between each racer. This is blended again by the difficulty value to get the actual distance between racers.
	/// <summary>
	/// The random factor runs -0.5..0.5, so the default 0.25 shifts the spacing blend value by at
	/// most ±0.125.
	/// </summary>
	[SerializeField]
	[Tooltip("The distance between each racer is the minimum/max set above plus a random value times this variable.")]
	float _randomSpacing = 0.25f;			// The distance between each racer is the min/max blended  plus a random amount times this value.

	/// <summary>
	/// SetRace overwrites this with the race's NumCompetitors; the player fills one slot, so
	/// numCompetitors - 1 bots spawn.
	/// </summary>
	[Tooltip("The number of racers taking part, including the player.")]
	public int numCompetitors = 100;

	/// <summary>
	/// Set only after the intro screen finishes hiding and cleared at session end; it gates ranking
	/// in Update and the finish-line signal.
	/// </summary>
	bool _isRaceActive;
	[SerializeField]
	int _randomSeed;
	[SerializeField]
	UIScreen _raceIntroScreen;
	[SerializeField]
	TOD_Sky _timeOfDay;
	[SerializeField]
	MissionDisplay _missionDisplay;
	[SerializeField]
	RaceWinScreen _raceWinScreen;
	[SerializeField]
	UIScreen _raceFinishedScreen;
	[SerializeField]
	MusicPreset _raceWinMusic;
	[SerializeField]
	MusicPreset _raceSuperWinMusic;
	[SerializeField]
	MusicPreset _raceLoseMusic;
	[SerializeField]
	RaceCompetitorPool _competitors;
	/// <summary>
	/// Player's track distance at the start line; Update subtracts it so RACE_PROGRESS starts at
	/// zero there.
	/// </summary>
	float _startLineDistance;
	

	System.Random _random;
	/// <summary>
	/// Transient key written by race selection; its change signal calls OnRaceSelected.
	/// </summary>
	string _raceSelectTransientId = "RACE_SELECT";
	[SerializeField]
	[Tooltip("Number of races to complete to unlock a 'new' world.")]
	int _numRacesToCompleteToUnlockNextWorld = 5;	// World requirement for unlocking next world.
	/// <summary>
	/// One vehicle index per competitor slot, chosen and sorted by cost in InitialiseCompetitors.
	/// </summary>
	List<int> _randomSetupIxs = new List<int>();
	string _raceId;
	Race _race;
	List<Race> _races = new List<Race>();
	List<string> _worlds = new List<string>();
	/// <summary>
	/// Races sharing the current race's world, rebuilt by UpdateRacesForWorldList; LoadRaces also
	/// uses it as scratch while assigning indices.
	/// </summary>
	List<Race> _racesInActiveWorld = new List<Race>();
	[SerializeField]
	TaskInstance _taskInstance;
	bool _raceStarted;
	TrackBlueprintInstance _trackBlueprintInstance = new TrackBlueprintInstance();
	/// <summary>
	/// PrefsManager key holding the id of the last race started, read back by OnGameInitialised.
	/// </summary>
	string _lastRaceStartedId = "LAST_RACE_STARTED";

	#endregion
	#region Properties
	public bool IsRaceActive {get {return _isRaceActive;}}

	public List<Race> Races {get {return _races;}}
	public List<string> Worlds {get {return _worlds;}}
	public int RandomSeed {get {return _randomSeed;}}
	public string RaceId {get {return _raceId;}}	// Transient ID for currently selected race
	public Race Race {get {return _race;}}
	#endregion
	#region Methods

	public int RaceCountInActiveWorld { get { return _racesInActiveWorld.Count; } }

	/// <summary>
	/// OnGameInitialised reads _races[0], so it relies on LoadRaces here having produced at least
	/// one race.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();

		_random = new System.Random();
		_competitors = new RaceCompetitorPool();
		_competitors.ClearFunc = (RaceCompetitor item) => item.Clear();

		GameManager.sigSessionStarted += OnSessionStarted;
		GameManager.sigSessionFinished += OnSessionFinished;
		Transient.AddChangedSignal(_raceSelectTransientId, OnRaceSelected);
		InAppPurchaseManager.sigOnProductPurchased += OnProductPurchased;

		if (_raceIntroScreen != null)
		{
			_raceIntroScreen.sigHideCompleted += OnRaceIntroHideCompleted;
		}

		if (_raceWinScreen != null)
		{
			_raceWinScreen.sigHideCompleted += OnRaceWinHideCompleted;
		}

		LoadRaces();

		BaseGameManager.sigGameInitialised += OnGameInitialised;

		sigRaceTrigger += OnRaceTrigger;
	}

	void OnGameInitialised()
	{
		// A saved id that no longer matches any race (the race data changed) also falls back.
		string id = PrefsManager.GetString(_lastRaceStartedId, string.Empty);
		if (string.IsNullOrEmpty(id) || GetRace(id) == null)
		{
			id = _races[0].Id;
		}

		// SetRace refreshes the race transients and the same-world list; the race's world is then
		// made active so the game opens on it.
		SetRace(id);

		if (_race != null)
		{
			World world = WorldManager.Instance.GetWorld(_race.World);
			if (world != null)
			{
				WorldManager.Instance.SetActiveWorld(world);
			}
		}

		UpdateRaceTransients();
	}

	/// <summary>
	/// Each CSV row becomes one Race in file order; that order drives next-race, next-world and
	/// previous-world lookups.
	/// </summary>
	void LoadRaces()
	{
		if (_csvRaces == null)
		{
			return;
		}

		var raceRows = new List<Dictionary<string, string>>();
		CSVTools.ParseCSV(_csvRaces.text, raceRows);
		for (int i = 0; i < raceRows.Count; ++i)
		{
			Race race = new Race(raceRows[i]);

			// Before the race is added, count the already loaded races of its world; that count is
			// its zero-based place in the world, so the third row of a world gets Index 2.
			_racesInActiveWorld.Clear();
			GetRacesForWorld(race.World, _racesInActiveWorld);
			race.Index = _racesInActiveWorld.Count;

			// These handlers keep the RACES_* count transients current whenever a race's lock or
			// best position changes.
			race.sigLockedChanged += OnRaceLockedChanged;
			race.sigBestPositionChanged += OnRaceBestPositionChanged;

			_races.Add(race);

			// _worlds lists each world once, in order of first appearance.
			if (!_worlds.Contains(race.World))
			{
				_worlds.Add(race.World);
			}
		}

		// Leaves the first race in the file playable.
		UnlockDefaultRaces();
	}

	/// <summary>
	/// Returns progress to a fresh state: every race locked, missions not completed, best position
	/// -1 (never finished), then only the first race unlocked again.
	/// </summary>
	public void ResetAll()
	{
		// Lock all races, reset best position
		for (int i = 0; i < _races.Count; ++i)
		{
			_races[i].SetLocked(true);
			_races[i].SetMissionStatus(Race.MissionState.NotCompleted);
			_races[i].SetBestPosition(-1);

			if (i == 0)
			{
				SetRace(_races[i].Id); // Ensure the user is set to the first race if reset happens when they are set to some other race.
			}
		}

		UnlockDefaultRaces();

		// With the saved id gone, the next OnGameInitialised falls back to the first race.
		PrefsManager.DeleteKey(_lastRaceStartedId);
	}

	void UnlockDefaultRaces()
	{
		if (_races.Count > 0)
		{
			_races[0].SetLocked(false);
		}
	}

	/// <summary>
	/// The passed key is not used; the id is read from the RACE_SELECT transient.
	/// </summary>
	void OnRaceSelected(string transientId)
	{
		string raceId = Transient.GetString(_raceSelectTransientId, string.Empty);
		SetRace(raceId);
	}

	/// <summary>
	/// Does nothing when raceId is already selected. Expects an id that GetRace finds, because the
	/// lines below read _race.
	/// </summary>
	public void SetRace(string raceId)
	{
		if (_raceId != raceId)
		{
			_raceId = raceId;
			_race = GetRace(raceId);

			UpdateRacesForWorldList();

			Transient.SetString("RACE_ID", _race.Id);
			// Index is zero-based within the world, so the label shows Index+1: the first race of
			// a world reads as 1.
			Transient.SetString("RACE_NUMBER_TEXT", LocalizationManager.Localize("RACE_INDEX_LABEL").Replace("{1}", (_race.Index+1).ToString()));
			Transient.SetString("RACE_NAME", "\"" + LocalizationManager.Localize(raceId) + "\"");
			Transient.SetString("RACE_WORLD_NAME", LocalizationManager.Localize(_race.World));

			// The race's own competitor count and seed replace the inspector values.
			numCompetitors = _race.NumCompetitors;
			_randomSeed = _race.Seed;

			if (sigRaceChanged != null)
			{
				sigRaceChanged(_race);
			}
		}
	}

	/// <summary>
	/// Every frame: while a race is active, ranks competitors and publishes the player's rank and
	/// gap; otherwise marks every competitor unranked with -1.
	/// </summary>
	void Update()
	{
		List<RaceCompetitor> competitors = _competitors.Active;

		if (_isRaceActive)
		{	
			// Sort all the competitors based on their distance
			competitors.Sort((RaceCompetitor competitor1, RaceCompetitor competitor2) =>
			{
				var dist1 = competitor1.VehicleProxy.Distance;
				var dist2 = competitor2.VehicleProxy.Distance;
				return -dist1.CompareTo(dist2);
			});
			
			// Find the position of each racer from the queue.
			for (int i = 0; i < competitors.Count; ++i)
			{
				competitors[i].RacePosition = i;
			}

			// The player is in the pool because SpawnCompetitors takes a competitor for it first.
			VehicleProxy playerProxy = GameManager.Instance.PlayerProxy;
			RaceCompetitor playerCompetitor = GetRaceCompetitor(playerProxy);
			StatsManager.UpdateStat("STAT_RACE_POSITION", playerCompetitor.RacePosition);
			
			float distanceToNextRacer = 0;
			// nextPosition is the rank just ahead of the player. When the player leads it is -1
			// and the gap stays 0; otherwise the gap is that racer's distance minus the player's,
			// e.g. 920 - 870 = 50.
			int nextRacerPosition = playerCompetitor.RacePosition;
			int nextPosition = nextRacerPosition - 1;
			if (nextRacerPosition > 0)
			{
				distanceToNextRacer = competitors[nextPosition].VehicleProxy.Distance - playerProxy.Distance;
			}
			Transient.SetInt("NEXT_RACER_POSITION", nextPosition);
			Transient.SetFloat("DISTANCE_TO_NEXT_RACER", distanceToNextRacer);
		}
		else
		{
			for (int i = 0; i < competitors.Count; ++i)
			{
				competitors[i].RacePosition = -1;
			}
		}

		// Progress is distance past the start line over the track's minimum length, e.g. 1500 of
		// 3000 gives 0.5; outside an active race it is 0.
		float distance = 0;
		if (_isRaceActive)
		{
			distance = GameManager.Instance.player.Distance - _startLineDistance;
		}
		
		float progress = distance / _trackBlueprintInstance.minDistance;
		Transient.SetFloat("RACE_PROGRESS", progress);
	}

	/// <summary>
	/// Walks the active list backwards, despawns every bot vehicle but leaves the player's,
	/// detaches vehicles from their competitors and empties the pool.
	/// </summary>
	void Reset()
	{
		VehicleProxy proxy = GameManager.Instance.PlayerProxy;
		for (int i = _competitors.Active.Count - 1; i >= 0; --i)
		{
			RaceCompetitor competitor = _competitors.Active[i];
			competitor.RacePosition = -1;
			if (competitor.VehicleProxy != proxy)
			{
				VehicleManager.Instance.DespawnVehicle(competitor.VehicleProxy);
			}
			competitor.SetVehicle(null, null);
		}
		_competitors.Clear();
	}

	/// <summary>
	/// Skipped when no race is selected; otherwise the list is cleared first because
	/// GetRacesForWorld appends.
	/// </summary>
	void UpdateRacesForWorldList()
	{
		if (_race != null)
		{
			_racesInActiveWorld.Clear();
			GetRacesForWorld(_race.World, _racesInActiveWorld);
		}
	}

	/// <summary>
	/// Spawns one bot and sets its four stats from the player's default vehicle: each lands between
	/// the player's value minus 0.5 and plus 0.5 by difficulty, e.g. player acceleration 0.6 at
	/// difficulty 0.2 gives Lerp(0.1, 1.1, 0.2) = 0.3.
	/// </summary>
	public VehicleProxy SpawnCompetitor(VehicleSetup vehicleSetup, VehicleProxy playerProxy, float difficulty)
	{
		VehicleProxy proxy = VehicleManager.Instance.SpawnVehicle("BotRacer");
		proxy.VehicleSetup = vehicleSetup;
		
		VehicleInfo vehicleInfo = VehicleManager.Instance.GetVehicleInfo(vehicleSetup.id);

		float acceleration = difficulty;
		float topSpeed = difficulty;
		float strength = difficulty;
		float handling = difficulty;
		
		VehicleInfo playerVehicleInfo = VehicleManager.Instance.GetPlayerDefaultVehicle();
		float playerAcceleration = playerVehicleInfo.Acceleration;
		float playerTopSpeed = playerVehicleInfo.Speed;
		float playerStrength = playerVehicleInfo.Strength;
		float playerHandling = playerVehicleInfo.Handling;

		// Blend the start values of acceleration, etc, around the player so that it can be easier or harder than player but with some randomisation.
		acceleration = Mathf.Lerp(playerAcceleration - 0.5f, playerAcceleration + 0.5f, difficulty);
		topSpeed = Mathf.Lerp(playerTopSpeed - 0.5f, playerTopSpeed + 0.5f, difficulty);
		strength = Mathf.Lerp(playerStrength - 0.5f, playerStrength + 0.5f, difficulty);
		handling = Mathf.Lerp(playerHandling - 0.5f, playerHandling + 0.5f, difficulty);

		// A high player value at high difficulty can pass 1, and a low one can go below 0, so
		// every stat is clamped into 0..1.
		acceleration = Mathf.Clamp01(acceleration);
		topSpeed = Mathf.Clamp01(topSpeed);
		strength = Mathf.Clamp01(strength);
		handling = Mathf.Clamp01(handling);

		proxy.StatsInstance.accelerationXP = acceleration;
		proxy.StatsInstance.topSpeedXP = topSpeed;
		proxy.StatsInstance.strengthXP = strength;
		proxy.StatsInstance.handlingXP = handling;

		// The bot's competitor entry records the difficulty it was tuned with.
		RaceCompetitor competitor = _competitors.Take();
		competitor.SetVehicle(proxy, vehicleInfo);

		competitor.Difficulty = difficulty;
		return proxy;
	}

	/// <summary>
	/// Fills _randomSetupIxs with numCompetitors random vehicle indices. A repeated index is
	/// rejected only when there are more vehicles than competitors, so smaller pools repeat
	/// vehicles; the player's current vehicle is always rejected.
	/// </summary>
	void InitialiseCompetitors()
	{
		// Choose random vehicles from the racer pool as an index. Index needs to be in a list so it can be sorted by some criteria
		// to give a difficulty progression.
		_randomSetupIxs.Clear();

		VehicleInfo playerVehicleInfo = GameManager.Instance.player.VehicleInfo;
		List<VehicleInfo> vehicleInfos = VehicleManager.Instance.VehicleInfos;
		for (int i = 0; i < numCompetitors; ++i)
		{
			int ix = 0;
			do
			{
				ix = Random.Range(0, vehicleInfos.Count);
				
				// Check to see if index already exists in chosen index list.
				if (_randomSetupIxs.Contains(ix) && vehicleInfos.Count > numCompetitors)
				{
					ix = -1;
				}
				// If index is equal to player vehicle, try again until it isn't. Prevent double player car.
				else if (vehicleInfos[ix] == playerVehicleInfo)
				{
					ix = -1;
				}
			} while (ix == -1);

			// Store the random index.
			_randomSetupIxs.Add(ix);
		}

		// Sort the list by vehicle cost
		_randomSetupIxs.Sort((int ix1, int ix2) =>
		{
			return vehicleInfos[ix1].Cost.CompareTo(vehicleInfos[ix2].Cost);
		});
	}

	/// <summary>
	/// Non-race sessions are ignored. The race id is saved before anything else, and track building
	/// waits for the interstitial to be fully shown.
	/// </summary>
	void OnSessionStarted(SessionType sessionType)
	{
		if (sessionType != SessionType.Race)
		{
			return;
		}

		Debug.LogFormat("RACE STARTED race={0}", _raceId);

		PrefsManager.SetString(_lastRaceStartedId, _raceId);

		// Once the interstitial is on screen we can tear down the game and load the new one safe in the knowledge the user
		// isn't looking
		UIScreenManager.Instance.ShowInterstitialScreen(OnInterstitialShowCompleted, OnInterstitialHideCompleted);

		// Races without a mission task have no task instance (the last race's was destroyed at its
		// finish), so the code below that reads it checks for null.
		if (!string.IsNullOrEmpty(_race.MissionTaskId))
		{
			// Created at session start so the mission display shows it through the intro;
			// OnPlayerCrossedStartLine resets its progress.
			_taskInstance = TaskManager.Instance.CreateTaskInstance(_race.MissionTaskId, _race.Difficulty, false);
			_missionDisplay.SetTaskInstance(_taskInstance);
		}

	}

	/// <summary>
	/// Rebuilds everything behind the shown interstitial: activates the race's world, generates
	/// sections seeded by the race's Seed, rebuilds the track, puts the player at the start and
	/// spawns rivals.
	/// </summary>
	void OnInterstitialShowCompleted(UIScreen screen)
	{
		Race race = GetRace(_raceId);
		World world = WorldManager.Instance.GetWorld(race.World);
		WorldManager.Instance.SetActiveWorld(world);

		_trackBlueprintInstance.Clear();
		// Race Length becomes minDistance, which Update also divides by for RACE_PROGRESS.
		_trackBlueprintInstance.minDistance = _race.Length;
		_trackBlueprintInstance.Blueprint = world.TrackBlueprint;
		_trackBlueprintInstance.GenerateSections(world, race.Seed, TrackBlueprintInstance.SectionGenerationOptions.Normal);

		TrackGenerator.Instance.ClearQueue();
		TrackGenerator.Instance.EnqueueSectionBlueprints(_trackBlueprintInstance.SectionBlueprintInstances);
		TrackGenerator.Instance.TearDownAndRebuild(2);

		GameManager.Instance.player.TeleportToTrackStart();

		// Vehicle indices must exist before SpawnCompetitors reads them.
		InitialiseCompetitors();
		SpawnCompetitors();

		if (TODManager.Instance != null &&
			TODManager.Instance.TimeOfDay != null)
		{
			TODManager.Instance.TimeOfDay.Cycle.Hour = race.TimeOfDay;
		}
		
		if (world.MusicPreset != null)
		{
			MusicManager.PlayPreset(world.MusicPreset);
		}

		screen.Hide();

		GameManager.Instance.SetUIVisibility(UIVisibility.Intro);
		// The speed limiter holds the player back until OnPlayerCrossedStartLine turns it off.
		GameManager.Instance.player.AutoAccelerate.SpeedLimiter = true;
	}

	/// <summary>
	/// The player takes the first pooled competitor; each bot i from 1 to numCompetitors - 1 is
	/// then placed further ahead.
	/// </summary>
	void SpawnCompetitors()
	{
		VehicleProxy playerProxy = GameManager.Instance.PlayerProxy;
		VehicleInfo playerVehicleInfo = VehicleManager.Instance.GetVehicleInfo(playerProxy.VehicleSetup.id);

		RaceCompetitor playerCompetitor = _competitors.Take();
		playerCompetitor.SetVehicle(playerProxy, playerVehicleInfo);

		// First gap: difficulty 0.5 with 100 and 200 places the nearest bot 150 ahead.
		float distance = Mathf.Lerp(_minStartSpacing, _maxStartSpacing, _race.Difficulty);

		List<VehicleSetup> vehicleSetups = VehicleManager.Instance.VehicleSetups;

		// Competitor one is the player.
		for (int i = 1; i < numCompetitors; ++i)
		{
			// t runs from 1/(n-1) up to 1; with 5 racers and race Difficulty 0.8 the bots get 0.2,
			// 0.4, 0.6, 0.8.
			float t = (float)i / (float)(numCompetitors - 1);
			float difficulty = _race.Difficulty * t;

			int ix = _randomSetupIxs[i];
			VehicleSetup vehicleSetup = vehicleSetups[ix];
			VehicleProxy proxy = SpawnCompetitor(vehicleSetup, playerProxy, difficulty);

			proxy.Distance = playerProxy.Distance + distance;
			// System.Random.Next excludes its upper bound, so the lane is 1, 2 or 3.
			proxy.Lane = _random.Next(1, 4);

			// Race Difficulty plus a random shift picks the gap; Mathf.Lerp clamps its blend to
			// 0..1, so difficulty 0.5 gives gaps from 137.5 to 162.5.
			float spaceBetweenRacers = _race.Difficulty + Random.Range(-0.5f, 0.5f) * _randomSpacing;

			distance += Mathf.Lerp(_minNextRacerSpacing, _maxNextRacerSpacing, spaceBetweenRacers);
		}
	}

	/// <summary>
	/// After the interstitial hides, the player's comment plays, and OnInaneCommentCompleted then
	/// shows the intro screen.
	/// </summary>
	void OnInterstitialHideCompleted(UIScreen screen)
	{
		GameManager.Instance.player.SayInaneComment(OnInaneCommentCompleted);
	}

	/// <summary>
	/// The race only counts as active once the intro screen has finished hiding; ranking and the
	/// finish trigger wait for this. The pause screen and quitting hide the intro too, and start
	/// nothing.
	/// </summary>
	void OnRaceIntroHideCompleted(UIScreen screen)
	{
		if (PauseManager.IsGamePaused || GameManager.Instance.Session != SessionType.Race)
		{
			return;
		}

		GameManager.Instance.SetGameState(GameManager.GameState.RaceActive);
		_isRaceActive = true;
	}

	/// <summary>
	/// A win passes through the win screen before the finished screen; a loss goes straight there.
	/// </summary>
	void OnRaceWinHideCompleted(UIScreen screen)
	{
		ShowRaceFinishedScreen();
	}

	void ShowRaceFinishedScreen()
	{
		UIScreenManager.Instance.SetScreen(_raceFinishedScreen);
	}

	void OnInaneCommentCompleted()
	{
		UIScreenManager.Instance.SetScreen(_raceIntroScreen);
	}

	/// <summary>
	/// Only a completed race shows results; other results just tear down. OnRaceFinished must run
	/// before Reset, since Reset empties the pool that GetRaceCompetitor searches.
	/// </summary>
	void OnSessionFinished(SessionType sessionType, SessionResult result)
	{
		if (sessionType != SessionType.Race)
		{
			return;
		}

		if (result == SessionResult.Completed)
		{
			VehicleProxy playerProxy = GameManager.Instance.PlayerProxy;
			RaceCompetitor playerCompetitor = GetRaceCompetitor(playerProxy);
			Debug.Log ("playerCompetitor.RacePosition=" + playerCompetitor.RacePosition);
			bool isTaskComplete = _taskInstance != null && _taskInstance.IsTaskComplete;
			// Positions are zero-based, so < 3 is the top three; position 5 still wins if the
			// mission task is done, and first place with the task done plays the super-win music.
			if (playerCompetitor.RacePosition < 3 || isTaskComplete)
			{
				if (playerCompetitor.RacePosition == 0 && isTaskComplete)
				{
					MusicManager.PlayPreset(_raceSuperWinMusic);
				}
				else
				{
					MusicManager.PlayPreset(_raceWinMusic);
				}

				_raceWinScreen.Show(_race, playerCompetitor.RacePosition, isTaskComplete);
			}
			else
			{
				MusicManager.PlayPreset(_raceLoseMusic);
				ShowRaceFinishedScreen();
			}

			OnRaceFinished();
		}

		// Teardown runs for every race result, completed or not.
		Reset();

		if (_taskInstance != null)
		{
			TaskManager.Instance.DestroyTaskInstance(_taskInstance);
			_taskInstance = null;
		}

		_missionDisplay.SetTaskInstance(null);
		_isRaceActive = false;
	}

	/// <summary>
	/// Records the session time on the race's leaderboard stat, updates best position, unlocks what
	/// follows, derives the mission state and raises sigRaceFinished before stats and achievements.
	/// </summary>
	void OnRaceFinished()
	{
		float raceTime = StatsManager.ValueForStat("SESSION.STAT_SESSION_TIME");
		string lbStat = "STAT_LB_" + _raceId;
		bool raceTimeRanked = StatsManager.UpdateStat(lbStat, raceTime);
		float bestRaceTime = StatsManager.ValueForStat("LIFETIME." + lbStat);
		Transient.SetFloat("RACE_TIME", raceTime);
		Transient.SetFloat("BEST_RACE_TIME", bestRaceTime);
		Transient.SetBool("NEW_BEST_TIME_RACE", raceTimeRanked);

		VehicleProxy proxy = GameManager.Instance.PlayerProxy;
		RaceCompetitor playerCompetitor = GetRaceCompetitor(proxy);
		int racePosition = playerCompetitor.RacePosition;
		Transient.SetInt("RACE_POSITION", racePosition);

		Race race = GetRace(_raceId);
		// -1 means never finished, so any position replaces it; otherwise only a lower, better
		// position does.
		if (race.BestPosition == -1 || racePosition < race.BestPosition)
		{
			race.SetBestPosition(racePosition);
		}

		UnlockNextRace();
		Race.MissionState missionState = Race.MissionState.NotCompleted;
		if (_taskInstance != null && _taskInstance.IsTaskComplete)
		{
			// With the mission done, position 0 gives CompletedInFirstPlace and position 1 or
			// worse gives CompletedInSecondOrLower.
			missionState = racePosition == 0 ? Race.MissionState.CompletedInFirstPlace : Race.MissionState.CompletedInSecondOrLower;
		}

		Transient.SetInt("RACE_MISSION_STATUS", (int)missionState);

		// Mission state only improves: NotCompleted < CompletedInSecondOrLower < CompletedInFirstPlace
		// by enum order.
		if (race.MissionStatus < missionState)
		{
			race.SetMissionStatus(missionState);
		}

		if (sigRaceFinished != null)
		{
			sigRaceFinished(_race, racePosition, missionState);
		}

		UpdateStatsAndAchievements(racePosition);
	}

	/// <summary>
	/// _racesInActiveWorld holds the current race's world, so the per-world achievement needs every
	/// race there to have BestPosition 0.
	/// </summary>
	void UpdateStatsAndAchievements(int racePosition)
	{
		if (racePosition == 0)
		{
			StatsManager.UpdateStat("STAT_RACE_FIRSTS", 1);
		}

		int numberOfRacesInWorld = _racesInActiveWorld.Count;
		int numberOfFirstPlaces = 0;
		for (int i = 0; i < _racesInActiveWorld.Count; ++i)
		{
			Race race = _racesInActiveWorld[i];
			if (race.BestPosition == 0)
			{
				numberOfFirstPlaces += 1;
			}
		}

		World world = WorldManager.Instance.GetWorld(Race.World);
		string achievementId = "ACH_ALL_FIRST_IN_" + world.BaseId;

		if (numberOfRacesInWorld == numberOfFirstPlaces)
		{
			SocialManager.Instance.SetAchievementEarned(achievementId);
		}

		// Earned only when every race's mission is completed in first place.
		bool allRacesCompletedInFirstPlace = true;
		for (int i = 0; i < _races.Count; ++i)
		{
			if (_races[i].MissionStatus != Race.MissionState.CompletedInFirstPlace)
			{
				allRacesCompletedInFirstPlace = false;
				break;
			}
		}

		if (allRacesCompletedInFirstPlace)
		{
			SocialManager.Instance.SetAchievementEarned("ACH_MAXIMUM_ALL_TRACKS");
		}

		// Stat for number of clean wins
		float numTakedowns = StatsManager.ValueForStat("SESSION.STAT_TAKEDOWNS_TOTAL");
		StatsManager.UpdateStat("STAT_RACE_TAKEDOWNS_MIN", numTakedowns);

		// Counts bots with at least one takedown this race; when it equals every bot,
		// NumCompetitors - 1, the full-takedowns stat increments.
		int numRacers = 0;
		VehicleProxy playerProxy = GameManager.Instance.PlayerProxy;
		for (int i = 0; i < _competitors.Active.Count; ++i)
		{
			RaceCompetitor racer = _competitors.Active[i];
			if (racer.VehicleProxy != playerProxy && racer.VehicleInfo.TakedownsThisRace > 0)
			{
				numRacers++;
			}
		}

		if (numRacers == Race.NumCompetitors - 1)
		{
			StatsManager.UpdateStat("STAT_RACE_FULL_TAKEDOWNS", 1);
		}
	}

	/// <summary>
	/// Next race in file order after the current id, or null at the end of the list; it may belong
	/// to the next world.
	/// </summary>
	Race GetNextRace()
	{
		Race nextRace = null;
		int raceIndex = _races.FindIndex(x => x.Id == _raceId);
		if (_races.Count > raceIndex + 1)
		{
			nextRace = _races[raceIndex + 1];
		}

		return nextRace;
	}

	/// <summary>
	/// Walks forward in file order to the first race of a different world and returns that world;
	/// null if none follows or the race is not listed, since IndexOf's -1 fails the loop test.
	/// </summary>
	string GetNextWorld(Race race)
	{
		string nextWorld = null;

		int startRaceIndex = _races.IndexOf(race);
		int raceIndex = startRaceIndex;
		while (raceIndex >= 0 && raceIndex < _races.Count - 1)
		{
			raceIndex++;

			if (_races[raceIndex].World != race.World)
			{
				nextWorld = _races[raceIndex].World;
				break;
			}
		}

		return nextWorld;
	}

	/// <summary>
	/// Walks backward the same way; races of the first world get null.
	/// </summary>
	string GetPrevWorld(Race race)
	{
		string prevWorld = null;

		int startRaceIndex = _races.IndexOf(race);
		int raceIndex = startRaceIndex;
		while (raceIndex > 0 && raceIndex < _races.Count)
		{
			raceIndex--;

			if (_races[raceIndex].World != race.World)
			{
				prevWorld = _races[raceIndex].World;
				break;
			}
		}

		return prevWorld;
	}

	/// <summary>
	/// With the threshold at 5, finishing a fifth distinct race of a world unlocks the first race
	/// of the following world; a sixth leaves it alone, while the criteria signal fires at counts
	/// up to 5.
	/// </summary>
	void UnlockNextRace()
	{
		// Note: This function is designed so that a world cannot be unlocked more than once. i.e. if a player has all races back in number rank.
		Race nextRace = GetNextRace();
		if (nextRace != null)
		{
			nextRace.SetLocked(false);
		}

		// Computed before any unlock so the signal names the world that this world's progress
		// leads to.
		string nextWorld = GetNextWorld(Race);

		int newNumberCompleted = GetNumberOfCompletedRacesInWorld(Race.World);
		if (newNumberCompleted == _numRacesToCompleteToUnlockNextWorld)
		{
			int raceIndex = _races.IndexOf(_race);
			while (raceIndex + 1 < _races.Count)
			{
				raceIndex++;

				if (_races[raceIndex].World != _race.World)
				{
					_races[raceIndex].SetLocked(false);
					break;
				}
			}
		}

		if (newNumberCompleted <= _numRacesToCompleteToUnlockNextWorld)
		{
			if (sigWorldLockedCriteriaChanged != null)
			{
				sigWorldLockedCriteriaChanged(nextWorld);
			}
		}
	}

	/// <summary>
	/// Builds the unlock hint from the previous world's progress, or empty for the first world;
	/// with threshold 5 and 3 done, 2 fills {0} and the localised previous world fills {1}.
	/// </summary>
	public string GetRaceUnlockCriteria(Race race)
	{
		string prevWorld = GetPrevWorld(race);
		if (string.IsNullOrEmpty(prevWorld))
		{
			return string.Empty;
		}

		int numRacesInWorldCompleted = GetNumberOfCompletedRacesInWorld(prevWorld);

		string racesText = LocalizationManager.Localize("WORLD_UNLOCK_COUNT_LABEL");
		int numberOfRacesToComplete = _numRacesToCompleteToUnlockNextWorld - numRacesInWorldCompleted;
		string numRacesText = StatsManager.Instance.FormatUnitValue("UNIT_RACE", numberOfRacesToComplete);
		string prevWorldText = LocalizationManager.Localize(prevWorld);
		return string.Format(racesText, numRacesText, prevWorldText);
	}

	/// <summary>
	/// Counts a world's races whose IsBestTimeSet is true; replaying a counted race adds nothing.
	/// </summary>
	int GetNumberOfCompletedRacesInWorld(string world)
	{
		int numberOfRacesInWorldCompleted = 0;
		for (int i = 0; i < _races.Count; ++i)
		{
			Race comparisonRace = _races[i];
			if (comparisonRace.World == world && comparisonRace.IsBestTimeSet)
			{
				numberOfRacesInWorldCompleted++;
			}
		}

		return numberOfRacesInWorldCompleted;
	}

	/// <summary>
	/// At the last race the selection stays unchanged.
	/// </summary>
	public void MoveToNextRace()
	{
		Race nextRace = GetNextRace();
		if (nextRace != null)
		{
			SetRace(nextRace.Id);
		}
	}

	/// <summary>
	/// Linear search over active competitors; logs an error and returns null when none holds the
	/// proxy, e.g. after Reset.
	/// </summary>
	public RaceCompetitor GetRaceCompetitor(VehicleProxy vehicleProxy)
	{
		for (int i = 0; i < _competitors.Active.Count; ++i)
		{
			if (_competitors.Active[i].VehicleProxy == vehicleProxy)
			{
				return _competitors.Active[i];
			}
		}

		Debug.LogError("Unable to find Race Competitor for VehicleProxy " + vehicleProxy);
		return null;
	}

	/// <summary>
	/// Triggers crossed by other vehicles raise nothing.
	/// </summary>
	public void ActivateRaceTrigger(VehicleProxy vehicleProxy, RaceTriggerType trigger)
	{
		if (GameManager.Instance.PlayerProxy == vehicleProxy && sigRaceTrigger != null)
		{
			sigRaceTrigger(vehicleProxy, trigger);
		}
	}

	/// <summary>
	/// The finish line counts only once the race is active, so crossing it during the intro raises
	/// nothing.
	/// </summary>
	void OnRaceTrigger(VehicleProxy vehicleProxy, RaceTriggerType trigger)
	{
		if (GameManager.Instance.Session != SessionType.Race)
		{
			return;
		}

		RaceCompetitor competitor = GetRaceCompetitor(vehicleProxy);

		if (trigger == RaceTriggerType.FinishLine)
		{
			if (_isRaceActive && sigPlayerFinished != null)
			{
				sigPlayerFinished(competitor);
			}
		}
		else if (trigger == RaceTriggerType.StartLine)
		{
			OnPlayerCrossedStartLine(vehicleProxy);
		}
	}

	/// <summary>
	/// Hiding the intro screen leads to OnRaceIntroHideCompleted, which activates the race; the
	/// start distance saved here zeroes RACE_PROGRESS.
	/// </summary>
	void OnPlayerCrossedStartLine(VehicleProxy playerProxy)
	{
		GameManager.Instance.player.AutoAccelerate.SpeedLimiter = false;

		_raceIntroScreen.Hide();
		
		_startLineDistance = playerProxy.Distance;
		
		GameManager.Instance.SetUIVisibility(UIVisibility.Game);
		UIScreenManager.Instance.SetScreen(GameManager.Instance.hudScreen);
		if (_taskInstance != null)
		{
			_taskInstance.Reset();
		}
		GameManager.Instance.FinishSessionIntro();
		
		if (sigPlayerStarted != null)
		{
			sigPlayerStarted(playerProxy);
		}
	}

	/// <summary>
	/// Appends without clearing, so callers clear the list first.
	/// </summary>
	public void GetRacesForWorld(string worldId, List<Race> races)
	{
		for (int i=0; i<_races.Count; ++i)
		{
			if (_races[i].World == worldId)
			{
				races.Add(_races[i]);
			}
		}
	}

	/// <summary>
	/// First race of the world in file order, or null.
	/// </summary>
	public Race GetFirstRaceForWorld(string worldId)
	{
		Race race = null;

		for (int i=0; i<_races.Count; ++i)
		{
			if (_races[i].World == worldId)
			{
				race = _races[i];
				break;
			}
		}

		return race;
	}

	/// <summary>
	/// Logs an error and returns null for an unknown id.
	/// </summary>
	public Race GetRace(string raceId)
	{
		for (int i=0; i<_races.Count; ++i)
		{
			if (_races[i].Id == raceId)
			{
				return _races[i];
			}
		}

		Debug.LogError("No race found with id=" + raceId);
		return null;
	}
	#endregion
	#region Common
	/// <summary>
	/// Owning the all-races product unlocks every race and grants infinite race tokens.
	/// </summary>
	void OnProductPurchased(InAppProduct product)
	{
		if (product.Id == "IAP_ALL_RACES" && product.IsOwned)
		{
			GameManager.Instance.player.SetInfiniteRaceTokens(true);	
			UnlockAllRaces();
		}
	}

	public void UnlockAllRaces()
	{
		for (int i=0; i<_races.Count; ++i)
		{
			_races[i].SetLocked(false);
		}
	}

	void OnRaceLockedChanged(Race race)
	{
		UpdateRaceTransients();
	}

	void OnRaceBestPositionChanged(Race race)
	{
		UpdateRaceTransients();
	}

	/// <summary>
	/// Placed counts best positions 0, 1 or 2, a top-three finish; -1, never finished, fails the
	/// &gt;= 0 test.
	/// </summary>
	void UpdateRaceTransients()
	{
		Transient.SetInt("RACES_COUNT", _races.Count);
		int racesLockedCount = 0;
		int racesPlacedCount = 0;

		for (int i=0; i<_races.Count; ++i)
		{
			if (_races[i].IsLocked)
			{
				racesLockedCount++;
			}

			if (_races[i].BestPosition >=0 && _races[i].BestPosition < 3)
			{
				racesPlacedCount++;
			}
		}

		Transient.SetInt("RACES_LOCKED_COUNT", racesLockedCount);
		Transient.SetInt("RACES_UNLOCKED_COUNT", _races.Count - racesLockedCount);
		Transient.SetInt("RACES_PLACED_COUNT", racesPlacedCount);
	}
	#endregion
	#region Classes

	/// <summary>
	/// Pool that SpawnCompetitors takes from and Reset empties; Active holds the taken competitors.
	/// </summary>
	[System.Serializable]
	public class RaceCompetitorPool : TypedPool<RaceCompetitor, ListOfRaceCompetitor>
	{
		public RaceCompetitorPool() : base(true)
		{
		}
	}

	#endregion
}
