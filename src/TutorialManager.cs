/*
 * Runs the tutorial session as a queue of messages read from a CSV asset. When a tutorial session
 * starts it plays the world's music and, behind an interstitial, resets NPCs, track, player
 * vehicle, world and time of day before starting the first message. Each message shows an alert,
 * applies its setup actions and may create a task. The next message starts when that task
 * completes or when the newest active message's duration runs out. After the last message it
 * finishes the session as completed and stores the flag, and a completed tutorial session then
 * starts the first race. While active it is TrackGenerator's blueprint supplier, feeding sections
 * from the current message.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class TutorialManager : SingletonBehaviour<TutorialManager>, ISectionBlueprintSupplier {

	public TextAsset csvTutorialSteps;
	
	private SectionBlueprint _activeSectionBlueprint;

	public AlertManager speechAlertManager;
	public GameObject speechAlertPrefab;
	public AlertManager instructionAlertManager;
	public GameObject instructionAlertPrefab;

	[SerializeField] private bool _isActive = false;
	[SerializeField] private bool _isCompleted = false;
	[SerializeField] private World _world;
	[SerializeField] private UIScreen _tutorialScreen;
	private int _messageIx = 0;
	/// <summary>
	/// Seconds since the current message started; NextMessage resets it, and it is logged, cut to
	/// whole seconds, when the message's task completes.
	/// </summary>
	private float _timer = 0.0f;
	public Action sigOnTutorialCompleted;
	
	[SerializeField] private TaskInstance _taskInstance;
	/// <summary>
	/// Bot spawned by the last SpawnFodder action; a later DespawnFodder removes this one.
	/// </summary>
	private VehicleProxy _fodderRacer;
	
	public List<SectionBlueprint> sectionBlueprints = new List<SectionBlueprint>();
	[SerializeField] private float _timeOfDay = 11.0f;
	[SerializeField] private List<TutorialMessage> _messages = new List<TutorialMessage>();
	private List<TutorialMessage> _activeMessages = new List<TutorialMessage>();
	public float messageDuration = 2.0f;
	[SerializeField] private float _fodderOffset = 75f;
	
	public bool IsActive {
		get { return _isActive; }
	}
	
	public bool IsCompleted {
		get { return _isCompleted; }
	}
	
	private void Reset() {
		_messageIx = 0;
		_timer = 0.0f;
		_activeMessages.Clear();
	}
	
	// Use this for initialization
	void Start () {
		// Convert CSV to messages
		List<Dictionary<string, string>> tutorialSteps = new List<Dictionary<string, string>>();
		CSVTools.ParseCSV(csvTutorialSteps.text, tutorialSteps);
		
		for (int i = 0; i < tutorialSteps.Count; i++) {
			Dictionary<string, string> row = tutorialSteps[i];
			// Only the exact value No skips a row; any other value, including an empty one, keeps
			// it. Parsed rows are appended to whatever _messages already holds.
			if (row["Enabled"] == "No") {
				continue;
			}
			
			TutorialMessage tutorialMessage = new TutorialMessage(row);
			tutorialMessage.SectionBlueprint = FindSectionBlueprint(tutorialMessage.SectionBlueprintName);
			
			_messages.Add(tutorialMessage);
		}
		
		GameManager.sigSessionStarted += OnSessionStarted;
		GameManager.sigSessionFinished += OnSessionFinished;
		Reset();
		// Completion carries over between runs through PrefsManager; it is read here and written
		// by SetIsCompleted.
		_isCompleted = PrefsManager.GetBool("TUTORIAL_COMPLETED", false);
	}

	/// <summary>
	/// Returns the first blueprint whose name matches, or null if none does.
	/// </summary>
	private SectionBlueprint FindSectionBlueprint(string name) {
		SectionBlueprint sectionBlueprint = null;
		for (int i = 0; i < sectionBlueprints.Count; i++) {
			if (sectionBlueprints[i].name == name) {
				sectionBlueprint = sectionBlueprints[i];
				break;
			}
		}
		return sectionBlueprint;
	}

	private void OnSessionStarted(SessionType session) {
		if (session != SessionType.Tutorial) { return; }
		_isActive = true;
		if (_world.MusicPreset != null) {
            MusicManager.PlayPreset(_world.MusicPreset);
        }
		UIScreenManager.Instance.ShowInterstitialScreen(OnInterstitialShowCompleted, OnInterstitialHideCompleted);
	}
	
	private void OnInterstitialShowCompleted(UIScreen screen) {
		Debug.Log("TUTORIAL OnInterstitialShowCompleted");
		// The first message starts before the track rebuild, so _activeSectionBlueprint is already
		// set when the generator asks this supplier for sections.
		Reset();
		NextMessage();
		
		NPCManager.Instance.DespawnAllNPCs();
		TrackGenerator.Instance.ClearQueue();
		TrackGenerator.Instance.blueprintSupplier = this;
		TrackGenerator.Instance.TearDownAndRebuild(2);
		Player player = GameManager.Instance.player;
		player.SetDefaultVehicle();
        player.TeleportToTrackStart();
		GameManager.Instance.SetUIVisibility(UIVisibility.Intro);
		WorldManager.Instance.SetActiveWorld(_world);
		if (TODManager.Instance != null && TODManager.Instance.TimeOfDay != null) {
			TODManager.Instance.TimeOfDay.Cycle.Hour = _timeOfDay;
		}
		// In expo mode, the maximised upgrades of every vehicle are reset when the tutorial
		// starts.
		if (GameManager.Instance.ExpoModeEnabled) {
			VehicleManager.Instance.SetAllVehiclesMaximised(false);
		}
		screen.Hide();
	}
	
	private void OnInterstitialHideCompleted(UIScreen screen) {
		UIScreenManager.Instance.SetScreen(_tutorialScreen);
		GameManager.Instance.SetUIVisibility(UIVisibility.Game);
		GameManager.Instance.FinishSessionIntro();
	}
	
	private void OnSessionFinished(SessionType session, SessionResult result) {
		if (session != SessionType.Tutorial) { return; }
		// Detaching stops later track sections from being built from tutorial messages.
		TrackGenerator.Instance.blueprintSupplier = null;
        Reset();
		_isActive = false;
		
		if (result == SessionResult.Completed) {
			Debug.Log("TUTORIAL START RACE");
			// Assumes at least one race is registered; the tutorial hands straight over to the
			// first one.
			Race race = RaceManager.Instance.Races[0];
			RaceManager.Instance.SetRace(race.Id);
			GameManager.Instance.StartSession(SessionType.Race);
		}
	}

	// Update is called once per frame
	void Update () {
		if (!_isActive) { return; }
		float timeDelta = Time.deltaTime;
		_timer += timeDelta;
		
		UpdateActiveMessages(timeDelta);
	}
	
	private void NextMessage() {
		Mansplainer mansplainer = Mansplainer.Instance;
		// An index below the count starts a message, and an index equal to the count ends the
		// tutorial. The index is incremented only in the first branch, so it never passes the
		// count.
		if (_messageIx < _messages.Count) {
			TutorialMessage message = _messages[_messageIx];
			message.Reset();
			
			TaskManager taskManager = GameManager.Instance.TaskManager;
			
			// Any earlier message's task is destroyed first, so at most one tutorial task exists
			// at a time.
			if (_taskInstance != null) {
				taskManager.DestroyTaskInstance(_taskInstance);
				_taskInstance = null;
			}

			_timer = 0.0f;
			
			float duration = message.Duration;
			_activeSectionBlueprint = message.SectionBlueprint;

			AlertManager alertManager = null;
			GameObject alertPrefab = null;
			// Instruction messages use the instruction alert and manual steering, and dialog
			// messages use the speech alert and part steering; any other type gets no alert and
			// leaves the controls as they were.
			if (message.Type == TutorialMessageType.Instruction) {
				alertManager = instructionAlertManager;
				alertPrefab = instructionAlertPrefab;
				GameManager.Instance.EnableControls(GameManager.SteeringMode.ManualSteer);
			} else if (message.Type == TutorialMessageType.Dialog) {
				alertManager = speechAlertManager;
				alertPrefab = speechAlertPrefab;
				GameManager.Instance.EnableControls(GameManager.SteeringMode.PartSteer);
			}
			
			if (alertManager != null && alertPrefab != null) {
				message.alert = alertManager.CreateAlertInstance(alertPrefab, LocalizationManager.Localize(message.MessageId), null, null, duration);
			}

			// Actions are checked in this fixed order, so a message that lists both Show and Hide
			// for the same element ends with it hidden, whatever the CSV order.
			if (message.ContainsSetupAction(TutorialSetupAction.SpawnFodder)) {
				// The bot is placed _fodderOffset (75 by default) further along than the player
				// and copies the player's top speed XP.
				_fodderRacer = EndlessManager.Instance.SpawnBotRacer(GameManager.Instance.PlayerProxy.Distance + _fodderOffset);
				_fodderRacer.StatsInstance.topSpeedXP = GameManager.Instance.PlayerProxy.StatsInstance.topSpeedXP;
			}
			if (message.ContainsSetupAction(TutorialSetupAction.DespawnFodder)) {
				VehicleManager.Instance.DespawnVehicle(_fodderRacer);
			}
			if (message.ContainsSetupAction(TutorialSetupAction.ShowBoost)) {
				GameManager.Instance.player.ShowBoostHUD(true);
			}
			if (message.ContainsSetupAction(TutorialSetupAction.HideBoost)) {
				GameManager.Instance.player.ShowBoostHUD(false);
			}
			if (message.ContainsSetupAction(TutorialSetupAction.FillBoost)) {
				GameManager.Instance.GetPlayerVehicle().SetBoostEnabled(true);
				GameManager.Instance.GetPlayerVehicle().FillBoost();
			}
			if (message.ContainsSetupAction(TutorialSetupAction.DisableBoost)) {
				GameManager.Instance.GetPlayerVehicle().SetBoostEnabled(false);
			}
			if (message.ContainsSetupAction(TutorialSetupAction.ShowMissiles)) {
				GameManager.Instance.player.ShowMissileHUD(true);
			}
			if (message.ContainsSetupAction(TutorialSetupAction.HideMissiles)) {
				GameManager.Instance.player.ShowMissileHUD(false);
			}
			if (message.ContainsSetupAction(TutorialSetupAction.FillMissiles)) {
				GameManager.Instance.player.FillMissileBar();
			}
			if (message.ContainsSetupAction(TutorialSetupAction.DisableMissiles)) {
				GameManager.Instance.player.SetMissilesEnabled(false);
			}
			if (message.ContainsSetupAction(TutorialSetupAction.ShowMansplainBoost)) {
				mansplainer.MansplainBoost(true);
			}
			if (message.ContainsSetupAction(TutorialSetupAction.HideMansplainBoost)) {
				mansplainer.MansplainBoost(false);
			}
			if (message.ContainsSetupAction(TutorialSetupAction.ShowMansplainMissiles)) {
				mansplainer.MansplainMissile(true);
			}
			if (message.ContainsSetupAction(TutorialSetupAction.HideMansplainMissiles)) {
				mansplainer.MansplainMissile(false);
			}
			
			// Create the task instance that advances the message when completed
			if (!string.IsNullOrEmpty(message.TaskId)) {
				_taskInstance = taskManager.CreateTaskInstance(message.TaskId, message.TaskDifficulty, false);
				_taskInstance.sigOnTaskComplete += OnTaskComplete;
				// The closure captures this message, so it hides this message's alert even after
				// NextMessage has moved on.
				_taskInstance.sigOnTaskComplete += delegate(TaskInstance item) {
					mansplainer.OnTaskComplete();
					if (message != null && message.alert != null) {
						message.alert.HideImmediately();
					}
				};
				
				// These three task ids switch the overlay into a matching teaching mode; other
				// tasks show no overlay.
				if (message.TaskId == "TUTORIAL_TASK_STEERING") {
					mansplainer.MansplainSteering();
				} else if (message.TaskId == "TUTORIAL_TASK_TAKEDOWN") {
					mansplainer.MansplainTakedown();
				} else if (message.TaskId == "TUTORIAL_TASK_DRIFTING") {
					mansplainer.MansplainDrifting();
				}
				
				Analytics.LogEvent("Tutorial", "BEGIN_" + _taskInstance.Task.Id, 1);
			}

			_activeMessages.Add(message);
			_messageIx++;
		} else if (_messageIx == _messages.Count) {
			Debug.Log("Tutorial Completed - Finishing session");
			GameManager.Instance.FinishSession(SessionResult.Completed);
			SetIsCompleted(true);
		}
	}

	public void SetIsCompleted(bool isCompleted) {
		Debug.Log("Tutorial Set Completed - " + isCompleted);
		// Prefs are written only when the value changes, but the completed signal fires on every
		// call made while completed.
		if (_isCompleted != isCompleted) {
			_isCompleted = isCompleted;
			PrefsManager.SetBool("TUTORIAL_COMPLETED", isCompleted);
		}
		
		if (_isCompleted && (sigOnTutorialCompleted != null)) {
			sigOnTutorialCompleted();
		}
	}
	
	private void UpdateActiveMessages(float timeDelta) {
		bool lastMessageCompleted = false;
		// Walking backwards lets RemoveAt run without skipping entries. Only the newest message
		// finishing moves the tutorial on: with [A done, B running], A is dropped and nothing
		// advances; with [A running, B done], B is dropped and the next message starts. Messages
		// with a duration of 0 never expire here and wait for their task.
		for (int i = _activeMessages.Count - 1; i >= 0; i--) {
			TutorialMessage message = _activeMessages[i];
			message.Update(timeDelta);
			if (message.IsComplete) {
				if (i == _activeMessages.Count - 1) {
					lastMessageCompleted = true;
				}
				_activeMessages.RemoveAt(i);
			}
		}
		
		if (lastMessageCompleted) {
			NextMessage();
		}
	}
	
	private void OnTaskComplete(TaskInstance taskInstance) {
		Analytics.LogEvent("Tutorial", "COMPLETE_" + taskInstance.Task.Id, (long)_timer);
		NextMessage();
	}
	public void NextSectionBlueprint(SectionBlueprintInstance instance) {
		// Initialises the given section with the tutorial world and the current message's
		// blueprint, which is null when the message's blueprint name matched none.
		instance.Init(_world, _activeSectionBlueprint);
	}
}
