/*
 * Runs the Endless session type. When such a session starts it hooks takedowns and lives, becomes
 * the track generator's blueprint supplier, and rebuilds the world behind an interstitial; play
 * begins when the player first crosses the start line. While active, Update turns session distance
 * into a 0–1 difficulty, counts overtakes by comparing track distances, and spawns an AI racer
 * ahead when the player has passed them all. NextSectionBlueprint hands out sections from a
 * randomly seeded track blueprint, regenerating when used up, with NPC counts scaled by
 * difficulty. Running out of lives offers one revive; finishing despawns racers, restores the
 * hooks and records best time and score.
 */
using UnityEngine;
using System.Collections.Generic;

public class EndlessManager : SingletonBehaviour<EndlessManager>, ISectionBlueprintSupplier
{
  public TrackBlueprint trackBlueprint;
  /// <summary>
  /// Raised on a takedown with the proxy and whether that racer had already been overtaken.
  /// </summary>
  public System.Action<VehicleProxy, bool> sigRacerDestroyed;
  public System.Action<VehicleProxy> sigRacerOvertaken;
  public System.Action<VehicleProxy> sigPlayerStarted;

  public bool IsEndlessActive { get { return _isEndlessActive; } }

  [SerializeField]
  UIScreen _endlessIntroScreen;

  [SerializeField]
  UIScreen _endlessFinishScreen;

  [SerializeField]
  AlertManager _scoreItemAlertManager;

  [SerializeField]
  AlertPrefab _scoreItemPrefab;

  World _world;
  /// <summary>
  /// Null means no blueprint generated since the last rebuild, so the next generation uses Normal
  /// options with a start line; an empty list means the generated sections are used up.
  /// </summary>
  List<SectionBlueprintInstance> _trackSectionBlueprints;
  bool _isEndlessActive;
  
  [SerializeField]
  ReviveScreen _reviveScreen;
  /// <summary>
  /// Revives left this session; set to 1 when an Endless session starts.
  /// </summary>
  int _revives;
  /// <summary>
  /// 0 at or below _minDifficultyDistance, 1 at or beyond _maxDifficultyDistance, linear between.
  /// </summary>
  float _difficulty;
  TrackBlueprintInstance _trackBlueprintInstance = new TrackBlueprintInstance();

  [SerializeField]
  MinMaxFloat _distanceToSpawnRacers = new MinMaxFloat(100.0f, 115.0f);

  [SerializeField]
  float _minDifficultyDistance = 1000.0f;

  [SerializeField]
  float _maxDifficultyDistance = 10000.0f;

  /// <summary>
  /// With the next three fields, NPC minimum lerps from _minMinNPCs to _maxMinNPCs and maximum from
  /// _minMaxNPCs to _maxMaxNPCs as difficulty rises.
  /// </summary>
  [SerializeField]
  int _minMinNPCs = 2;

  [SerializeField]
  int _minMaxNPCs = 2;

  [SerializeField]
  int _maxMinNPCs = 6;

  [SerializeField]
  int _maxMaxNPCs = 10;

  /// <summary>
  /// XP given to every stat of a racer at full difficulty.
  /// </summary>
  [SerializeField]
  float _maxRacerDifficulty = 0.4f;

  List<VehicleProxy> _racers = new List<VehicleProxy>();
  List<int> _overtakenVehicles = new List<int>(); // UID of vehicles to overtake.
  /// <summary>
  /// A racer recorded here is never counted as overtaken afterwards.
  /// </summary>
  List<int> _destroyedVehicles = new List<int>(); // UID of vehicles destroyed.

  void Start()
  {
    GameManager.sigSessionStarted += OnStartSession;
    GameManager.sigSessionFinished += OnFinishSession;
    RaceManager.sigRaceTrigger += OnRaceTrigger;
    Transient.AddChangedSignal("WORLD_SELECT", OnWorldChanged);
    
    // Replaced whenever the WORLD_SELECT transient changes.
    _world = WorldManager.Instance.ActiveWorld;

    if (_reviveScreen != null)
    {
      _reviveScreen.sigRevived += OnRevived;
      _reviveScreen.sigTimedOut += OnReviveTimedOut;
    }
  }

  void Update()
  {
    // We aren't rolling yet.
    if (!_isEndlessActive)
    {
      return;
    }

    int racersBehind = 0;

    float playerDistance = GameManager.Instance.player.SessionDistance;
    // Example with the defaults: session distance 5500 gives 4500 / 9000 = 0.5; 500 clamps to 0
    // and 12000 clamps to 1.
    _difficulty = Mathf.Clamp01((playerDistance - _minDifficultyDistance) / (_maxDifficultyDistance - _minDifficultyDistance));

    float playerTrackDistance = GameManager.Instance.player.Distance;

    // The endless session runs along the track as the ScratchScene.  This means we can calculate
    // if we have passed any opponents by comparing only the track distance.

    List<VehicleProxy> racers = _racers;
    for (int i = 0; i < racers.Count; ++i)
    {
      VehicleProxy vehicleProxy = racers[i];

      // Oncomming racers don't count.
      if (vehicleProxy.IsOncoming)
      {
        continue;
      }

      // Each racer counts as overtaken once only; the UID list stops the alert and signal
      // repeating on later frames.
      if (playerTrackDistance > vehicleProxy.Distance)
      {
        if (!_overtakenVehicles.Contains(vehicleProxy.UID) && !_destroyedVehicles.Contains(vehicleProxy.UID))
        {
          _overtakenVehicles.Add(vehicleProxy.UID);

          FlashScoreReason("ENDLESS_OVERTAKE_LABEL");

          if (sigRacerOvertaken != null)
          {
            sigRacerOvertaken(vehicleProxy);
          }
        }
      }
      else
      {
        // Counts racers the player has not yet passed.
        ++racersBehind;
      }
    }

    // No racers left ahead of the player, so spawn a new one.
    if (racersBehind == 0)
    {
      // Spawns at most one racer per frame, placed ahead by the random offset.
      SpawnBotRacer(-1.0f);
    }
  }

  void OnTakedown(VehiclePhysics vehiclePhysics)
  {
    VehicleProxy vehicleProxy = VehicleManager.Instance.GetVehicleProxy(vehiclePhysics);
    // Recorded before the signal so a destroyed racer is not later counted as an overtake.
    _destroyedVehicles.Add(vehicleProxy.UID);

    FlashScoreReason("ENDLESS_TAKEDOWN_LABEL");

    if (sigRacerDestroyed != null)
    {
      sigRacerDestroyed(vehicleProxy, _overtakenVehicles.Contains(vehicleProxy.UID));
    }
  }

  void FlashScoreReason(string reasonId)
  {
    if (_scoreItemAlertManager != null && _scoreItemPrefab != null)
    {
      string message = LocalizationManager.Localize(reasonId);
      _scoreItemAlertManager.CreateAlertInstance(_scoreItemPrefab.gameObject, message,null, null, 1.0f);
    }
  }

  public VehicleProxy SpawnBotRacer(float distance = -1)
  {
    VehicleProxy vehicleProxy = VehicleManager.Instance.SpawnVehicle("EndlessRacer");

    if (distance < 0.0f)
    {
      // Example: player at 2000 and a random offset of 107 places the racer at 2107.
      distance = GameManager.Instance.PlayerProxy.Distance + _distanceToSpawnRacers.Random;
    }

    vehicleProxy.Distance = distance;

    // Example: difficulty 0.5 with the default cap 0.4 gives 0.2 XP on all six stats.
    float xp = _difficulty * _maxRacerDifficulty;
    Debug.LogFormat("Endless spawning new AI racer with {0} difficulty", xp);
    vehicleProxy.StatsInstance.accelerationXP = xp;
    vehicleProxy.StatsInstance.boostXP = xp;
    vehicleProxy.StatsInstance.handlingXP = xp;
    vehicleProxy.StatsInstance.massXP = xp;
    vehicleProxy.StatsInstance.strengthXP = xp;
    vehicleProxy.StatsInstance.topSpeedXP = xp;
    // OnVehicleDespawned removes the racer from _racers and drops this handler.
    vehicleProxy.sigOnDespawned += OnVehicleDespawned;

    // Assign vehicle setup.
    List<VehicleSetup> setups = VehicleManager.Instance.VehicleSetups;
    
    if (setups.Count > 0)
    {
      // Unity's integer Random.Range excludes the upper bound, so any index of the list can be
      // chosen.
      vehicleProxy.VehicleSetup = setups[Random.Range(0, setups.Count)];
    }

    _racers.Add(vehicleProxy);
    return vehicleProxy;
  }

  void OnVehicleDespawned(VehicleProxy vehicleProxy)
  {
    _racers.Remove(vehicleProxy);
    vehicleProxy.sigOnDespawned -= OnVehicleDespawned;
  }

  public void NextSectionBlueprint(SectionBlueprintInstance sectionBlueprintInstance)
  {
    if (_trackSectionBlueprints == null || _trackSectionBlueprints.Count == 0)
    {
      TrackBlueprintInstance.SectionGenerationOptions options = TrackBlueprintInstance.SectionGenerationOptions.NoStartLine;

      // ScratchScene will automatically generate a start line for us, so once we've worked through that
      // use NoStartLine instead of Normal.
      if (_trackSectionBlueprints == null)
      {
        options = TrackBlueprintInstance.SectionGenerationOptions.Normal;
      }

      _trackBlueprintInstance.Blueprint = trackBlueprint;

      // Pick a random seed.
      int seed = Random.Range(int.MinValue, int.MaxValue);
      _trackBlueprintInstance.GenerateSections(_world, seed, options);

      _trackSectionBlueprints = _trackBlueprintInstance.SectionBlueprintInstances;
    }

    SectionBlueprint sectionBlueprint = null;

    // Sections are consumed from the front of the list, one per call.
    SectionBlueprintInstance trackSectionBlueprintInstance = _trackSectionBlueprints[0];
    _trackSectionBlueprints.RemoveAt(0);

    sectionBlueprint = trackSectionBlueprintInstance.Blueprint;

    sectionBlueprintInstance.Init(_world, sectionBlueprint);

    // The casts truncate: difficulty 0.3 with the defaults gives min lerp(2,6) = 3.2 → 3 and max
    // lerp(2,10) = 4.4 → 4.
    int minNPCs = (int)Mathf.Lerp(_minMinNPCs, _maxMinNPCs, _difficulty);
    int maxNPCs = (int)Mathf.Lerp(_minMaxNPCs, _maxMaxNPCs, _difficulty);

    sectionBlueprintInstance.minNPCs = minNPCs;
    sectionBlueprintInstance.maxNPCs = maxNPCs;
  }

  void OnStartSession(SessionType session)
  {
    if (session != SessionType.Endless)
    {
      return;
    }

    _overtakenVehicles.Clear();
    _destroyedVehicles.Clear();

    Analytics.LogEvent("Session", "START_ENDLESS", 1);

    GameManager.Instance.sigOnTakedownBegin += OnTakedown;
    GameManager.Instance.player.sigOutOfLives += OnPlayerOutOfLives;
    // The player is not reset on destruction during Endless; lives and revives decide the outcome
    // instead. OnFinishSession restores ResetOnTrack.
    GameManager.Instance.PlayerProxy.DestroyedResponse = VehicleProxy.DestroyedAction.None;

    TrackGenerator.Instance.blueprintSupplier = this;

    UIScreenManager.Instance.ShowInterstitialScreen(OnInterstitialShowCompleted, OnInterstitialHideCompleted);

    // Reset transient flags.
    Transient.SetBool("NEW_BEST_SCORE_ENDLESS", false);
    Transient.SetBool("NEW_BEST_TIME_ENDLESS", false);

    // One revive per session.
    _revives = 1;
  }

  void OnInterstitialShowCompleted(UIScreen screen)
  {
    Debug.Log("ENDLESS - OnInterstitialShowCompleted");

    WorldManager.Instance.SetActiveWorld(_world);
    // Nulled before the rebuild so the sections it requests come from a fresh blueprint with a
    // start line.
    _trackSectionBlueprints = null;
    TrackGenerator.Instance.ClearQueue();
    TrackGenerator.Instance.TearDownAndRebuild(2);

    GameManager.Instance.player.TeleportToTrackStart();

    Race race = RaceManager.Instance.GetFirstRaceForWorld(_world.Id);
    if (TODManager.Instance != null && TODManager.Instance.TimeOfDay != null)
    {
      TODManager.Instance.TimeOfDay.Cycle.Hour = race.TimeOfDay;
    }

    if (_world.MusicPreset != null)
    {
      MusicManager.PlayPreset(_world.MusicPreset);
    }

    screen.Hide();
    GameManager.Instance.SetUIVisibility(UIVisibility.Intro);

    // Limit the speed so the player doesn't jump forward before the start gets set up and the race begins.
    GameManager.Instance.player.AutoAccelerate.SpeedLimiter = true;
  }

  void OnInterstitialHideCompleted(UIScreen screen)
  {
    UIScreenManager.Instance.SetScreen(_endlessIntroScreen);
  }

  void OnFinishSession(SessionType session, SessionResult result)
  {
    if (session != SessionType.Endless)
    {
      return;
    }

    // Stops Update's overtake and spawn work before the racers are despawned.
    _isEndlessActive = false;

    Analytics.LogEvent("Session", "FINISH_ENDLESS", 1);

    // Runs backwards since despawning may fire sigOnDespawned, whose handler removes the entry
    // from _racers.
    for (int i = _racers.Count - 1; i >= 0; --i)
    {
      VehicleManager.Instance.DespawnVehicle(_racers[i]);
    }

    GameManager.Instance.sigOnTakedownBegin -= OnTakedown;
    GameManager.Instance.player.sigOutOfLives -= OnPlayerOutOfLives;
    GameManager.Instance.PlayerProxy.DestroyedResponse = VehicleProxy.DestroyedAction.ResetOnTrack;

    TrackGenerator.Instance.blueprintSupplier = null;

    // Show the high scores if the race wasn't abandoned.
    if (result == SessionResult.Completed)
    {
      UpdateScoreTransients();

      // Show Endless High Scores.
      UIScreenManager.Instance.SetScreen(_endlessFinishScreen);
    }
  }

  void UpdateScoreTransients()
  {
    bool newHighScore;

    string baseId = _world.BaseId;
    string endlessTimeStat = "STAT_LB_" + baseId + "_ENDLESS_TIME";
    string endlessScoreStat = "STAT_LB_" + baseId + "_ENDLESS_SCORE";

    // Endless Time
    {
      // Starts from a flag already set this session, for example by the call made when the revive
      // screen opened, so a record found then is kept at finish. Session start resets both flags.
      newHighScore = Transient.GetBool("NEW_BEST_TIME_ENDLESS", false);

      // UpdateStat's bool result is ORed in, and the lifetime best is then read back for display.
      newHighScore |= StatsManager.UpdateStat(endlessTimeStat, StatsManager.ValueForStat("SESSION.STAT_SESSION_TIME"));
      float bestTimeEndless = StatsManager.ValueForStat("LIFETIME." + endlessTimeStat);
      Transient.SetFloat("BEST_TIME_ENDLESS", bestTimeEndless);
      Transient.SetBool("NEW_BEST_TIME_ENDLESS", newHighScore);
    }

    // Endless Score
    {
      newHighScore = Transient.GetBool("NEW_BEST_SCORE_ENDLESS", false);

      newHighScore |= StatsManager.UpdateStat(endlessScoreStat, StatsManager.ValueForStat("SESSION.STAT_ENDLESS_SCORE"));
      int bestScoreEndless = (int)StatsManager.ValueForStat("LIFETIME." + endlessScoreStat);
      Transient.SetInt("BEST_SCORE_ENDLESS", bestScoreEndless);
      Transient.SetBool("NEW_BEST_SCORE_ENDLESS", newHighScore);
    }
  }

  void OnWorldChanged(string transientId)
  {
    // Falls back to an empty id when the transient is unset.
    string worldId = Transient.GetString(transientId, string.Empty);
    _world = WorldManager.Instance.GetWorld(worldId);
  }

  void OnPlayerOutOfLives(Player player)
  {
    Debug.Log("ENDLESS = OUT OF LIVES");

    // A revive is offered only with a revive left, a rewarded video available and a revive screen
    // assigned; otherwise the run finishes at once.
    if (_revives > 0 && AdManager.Instance.IsRewardedVideoAvailable && _reviveScreen != null)
    {
      // Handle the UI and sound.
      GameManager.Instance.SetUIVisibility(UIVisibility.Menu);

      UIScreenManager.Instance.SetScreen(_reviveScreen);
      // Refreshes the best values so the revive screen can show them.
      UpdateScoreTransients();
    }
    else
    {
      // Give up and pretend the revive screen timed out.
      OnReviveTimedOut();
    }
  }

  void OnRevived()
  {
    --_revives;

    // The life is restored before the out-of-bounds reset so the player comes back on track.
    GameManager.Instance.player.lives++;
    GameManager.Instance.OnVehicleOutOfBounds(GameManager.Instance.PlayerPhysics, true);

    GameManager.Instance.SetUIVisibility(UIVisibility.Game);
  }

  void OnReviveTimedOut()
  {
    GameManager.Instance.OnFinshEndless();
    GameManager.Instance.OnVehicleOutOfBounds(GameManager.Instance.PlayerPhysics, true);
  }

  void OnRaceTrigger(VehicleProxy vehicleProxy, RaceTriggerType trigger)
  {
    if (GameManager.Instance.Session != SessionType.Endless)
    {
      return;
    }

    switch (trigger)
    {
      case RaceTriggerType.StartLine:
        OnPlayerCrossedStartLine(vehicleProxy);
        break;
    }
  }

  void OnPlayerCrossedStartLine(VehicleProxy playerProxy)
  {
    // Ignore this trigger after the player begins Endless.
    if (_isEndlessActive)
    {
      return;
    }

    Debug.Log("ENDLESS = CROSSED START LINE");

    _isEndlessActive = true;

    GameManager.Instance.player.AutoAccelerate.SpeedLimiter = false;
    _endlessIntroScreen.Hide();

    GameManager.Instance.SetUIVisibility(UIVisibility.Game);
    UIScreenManager.Instance.SetScreen(GameManager.Instance.hudScreen);

    GameManager.Instance.SetGameState(GameManager.GameState.EndlessActive);

    GameManager.Instance.FinishSessionIntro();

    if (sigPlayerStarted != null)
    {
      sigPlayerStarted(playerProxy);
    }
  }
}
