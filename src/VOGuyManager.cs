/*
 * Plays voice comments through one AudioSource in response to game events. It stays quiet when the
 * VO_GUY preference disables it or while the cooldown from the previous clip runs. Start hooks the
 * preference and waits for game initialisation before subscribing to player, race, purchase and
 * button signals. Every event funnels into PlayComment, which may swap the requested preset for a
 * random race, insult or self-loathing line.
 */
using UnityEngine;

public class VOGuyManager : MonoBehaviour
{
	public bool IsEnabled
	{
		get
		{
			return _enabled;
		}
		set
		{
			SetEnabled(value);
		}
	}

	[SerializeField]
	private AudioSource _audioSource;
	[SerializeField]
	private SFXPreset _sfxCarPurchased;
	[SerializeField]
	private SFXPreset _sfxMenus;
	[SerializeField]
	private SFXPreset _sfxMoneyMenuPurchase;
	[SerializeField]
	private SFXPreset _sfxNitro;
	[SerializeField]
	private SFXPreset _sfxRaceCrash;
	[SerializeField]
	private SFXPreset _sfxRaceGeneral;
	[SerializeField]
	private SFXPreset _sfxRaceFinishedLowPosition;
	[SerializeField]
	private SFXPreset _sfxRaceFinishedHighPosition;
	[SerializeField]
	private SFXPreset _sfxRandomInsults;
	[SerializeField]
	private SFXPreset _sfxRandomSelfLoathing;
	[SerializeField]
	private SFXPreset _sfxTakedown;
	[SerializeField]
	private SFXPreset _sfxInnocentTakedown;

	[SerializeField]
	private TaskInstance _nitroTask;

	[SerializeField]
	private float _volume = 1F;
	[SerializeField]
	private bool _enabled = true;

	private string _prefsKey = "VO_GUY";
	private float _minTimeTillNextComment;

	void Start()
	{
		BaseGameManager.sigGameInitialised += OnGameInitialised;

		PrefsManager.AddChangedSignal(_prefsKey, OnPrefsChanged);
		// Applies the stored preference at startup and defaults to enabled when none is saved.
		OnPrefsChanged(_prefsKey);
	}

	void Update()
	{
		if (_minTimeTillNextComment > 0F)
		{
			// Counts down in unscaled time, so the cooldown still expires when the time scale is
			// zero.
			_minTimeTillNextComment -= Time.unscaledDeltaTime;
		}
	}

	///////////////////////////////////////////////////////////////////////////
	// game callbacks
	///////////////////////////////////////////////////////////////////////////

	private void OnGameInitialised()
	{
		VehiclePhysics playerVehicle = GameManager.Instance.PlayerPhysics;
		playerVehicle.sigOnVehicleDamaged += OnVehicleDamaged;
		GameManager.Instance.sigCrashCameraShowComplete += OnTakedownCamera;
		playerVehicle.sigOpponentTakedown += OnTakedown;
		VehicleManager.sigVehiclePurchased += OnVehiclePurchased;
		InAppPurchaseManager.sigOnProductPurchased += OnProductPurchased;
		RaceManager.sigRaceFinished += OnRaceFinished;

		// Completing this task triggers the nitro line. Each boost end resets it with difficulty
		// 0, and each completion resets it with difficulty 1.
		_nitroTask = TaskManager.Instance.CreateTaskInstance("TASK_VO_GUY_NITRO", 0F, false);
		_nitroTask.sigOnTaskComplete += OnBoostTaskComplete;
		playerVehicle.sigBoostEnd += OnBoostEnd;

		UIButton.sigGlobalClicked += OnGlobalButtonClicked;
	}

	///////////////////////////////////////////////////////////////////////////
	// preferences
	///////////////////////////////////////////////////////////////////////////

	private void OnPrefsChanged(string key)
	{
		if (key == _prefsKey)
		{
			SetEnabled(PrefsManager.GetBool(_prefsKey, true));
		}
	}

	private void SetEnabled(bool enabled)
	{
		if (_enabled != enabled)
		{
			// _enabled changes before the preference is written, so a change signal that echoes
			// the same value stops at the comparison above.
			_enabled = enabled;
			PrefsManager.SetBool(_prefsKey, _enabled);
		}
	}

	///////////////////////////////////////////////////////////////////////////
	// call backs
	///////////////////////////////////////////////////////////////////////////

	private void OnGlobalButtonClicked(UIButton button)
	{
		// Random.Range with int bounds excludes the maximum, so each click has a 1 in 50 chance.
		if (Random.Range(0, 50) == 0)
		{
			PlayComment(_sfxMenus);
		}
	}

	private void OnRaceFinished(Race race, int racePosition, Race.MissionState missionState)
	{
		// Positions 1 and 2 count as high finishes.
		if (racePosition <= 2)
		{
			PlayComment(_sfxRaceFinishedHighPosition);
		}
		else
		{
			PlayComment(_sfxRaceFinishedLowPosition);
		}
	}

	private void OnBoostTaskComplete(TaskInstance taskInstance)
	{
		PlayComment(_sfxNitro);
		_nitroTask.Reset();
		_nitroTask.Difficulty = 1F;
	}

	private void OnBoostEnd()
	{
		_nitroTask.Reset();
		_nitroTask.Difficulty = 0F;
	}

	private void OnVehicleDamaged(VehiclePhysics vehiclePhysics)
	{
		if (GameManager.Instance.InSession && !GameManager.Instance.IsSessionIntro)
		{
			PlayComment(_sfxRaceCrash);
		}
	}

	private void OnProductPurchased(InAppProduct product)
	{
		PlayComment(_sfxMoneyMenuPurchase);
	}

	private void OnTakedownCamera()
	{
		PlayComment(_sfxTakedown);
	}

	private void OnTakedown(VehiclePhysics vehiclePhysics)
	{
		VehicleProxy vehicle = VehicleManager.Instance.GetVehicleProxy(vehiclePhysics);
		if (vehicle != null && vehicle.VehicleType == VehicleType.NPC)
		{
			PlayComment(_sfxInnocentTakedown);
		}
	}

	private void OnVehiclePurchased(VehicleInfo vehicleInfo)
	{
		if (vehicleInfo.IsPurchased)
		{
			PlayComment(_sfxCarPurchased);
		}
	}

	private void PlayComment(SFXPreset preset)
	{
		if (!_enabled || _minTimeTillNextComment > 0F)
		{
			return;
		}

		// Swap odds in a race: 1 in 10 for the general race line, then 1 in 8 of the rest for an
		// insult and 1 in 8 of what remains for self-loathing. Outside a race, an insult is 1/8
		// and self-loathing 7/64.
		if (GameManager.Instance.Session == SessionType.Race && Random.Range(0, 10) == 0)
		{
			preset = _sfxRaceGeneral;
		}
		else if (Random.Range(0, 8) == 0)
		{
			preset = _sfxRandomInsults;
		}
		else if (Random.Range(0, 8) == 0)
		{
			preset = _sfxRandomSelfLoathing;
		}

		if (preset != null && _audioSource != null)
		{
			AudioClip clip = preset.NextClip;
			if (clip != null)
			{
				_audioSource.PlayOneShot(clip, _volume);
				// The cooldown equals the clip length, so the next comment waits until this one
				// has finished; a null preset, source or clip leaves the cooldown unchanged.
				_minTimeTillNextComment = clip.length;
			}
		}
	}
}
