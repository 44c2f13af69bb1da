/*
 * Tutorial overlay that shows and hides guide objects: steer buttons, drift buttons, hold labels
 * and the boost and missile guides. TutorialManager switches it between modes through the
 * Mansplain methods and OnTaskComplete, and the start or finish of a tutorial session hides
 * everything. During the drifting step it follows digital left and right thumb input. Each frame
 * it shows the drift button on the side not yet held, plus a hold label under the thumb that went
 * down first.
 */
using UnityEngine;

public class Mansplainer : SingletonBehaviour<Mansplainer> {
	
	[SerializeField] private GameObject _leftButton;
	[SerializeField] private GameObject _rightButton;
	[SerializeField] private GameObject _missileGuide;
	[SerializeField] private GameObject _boostGuide;
	[SerializeField] private GameObject _leftDriftButton;
	[SerializeField] private GameObject _rightDriftButton;
	[SerializeField] private GameObject _leftHoldLabel;
	[SerializeField] private GameObject _rightHoldLabel;
	
	private bool _mansplainingDrift = false;

	private bool _leftDown = false;
	private bool _rightDown = false;
	/// <summary>
	/// Each of these is true while its thumb is held after going down with the other thumb up and
	/// the vehicle not drifting.
	/// </summary>
	private bool _leftDownFirst = false;
	private bool _rightDownFirst = false;
	
	private VehiclePhysics _playerVehicle;
	private VehicleHUD _playerHUD;
	private MissileLauncher _missileLauncher;
	
	private void InitProperties() {
		// The vehicle is fetched again on every call, but the HUD and launcher are fetched only
		// while they are still null.
		_playerVehicle = GameManager.Instance.GetPlayerVehicle();
		if (_playerHUD == null) {
			_playerHUD = _playerVehicle.GetComponent<VehicleHUD>();
		}
		if (_missileLauncher == null) {
			_missileLauncher = _playerVehicle.GetComponent<MissileLauncher>();
		}
	}

	// Use this for initialization
	void Start () {
		InitProperties();
		
		HideAll();

		InputManager.Instance.sigDigitalLeft += OnLeftThumb;
		InputManager.Instance.sigDigitalRight += OnRightThumb;
		
		GameManager.sigSessionStarted += OnSessionStarted;
		GameManager.sigSessionFinished += OnSessionFinished;
	}

	void OnDestroy () {
		if (InputManager.Instance != null) {
			InputManager.Instance.sigDigitalLeft -= OnLeftThumb;
			InputManager.Instance.sigDigitalRight -= OnRightThumb;
		}
		GameManager.sigSessionStarted -= OnSessionStarted;
		GameManager.sigSessionFinished -= OnSessionFinished;
	}
	
	
	private void OnSessionStarted(SessionType sessionType) {
		// Start and finish both hide everything, so no guide carries over between tutorial runs.
		if (sessionType == SessionType.Tutorial) {
			HideAll();
			ShowMissileGuide(false);
			ShowBoostGuide(false);
		}
	}
	
	private void OnSessionFinished(SessionType sessionType, SessionResult result) {
		if (sessionType == SessionType.Tutorial) {
			HideAll();
			ShowMissileGuide(false);
			ShowBoostGuide(false);
		}
	}
	
	public void OnTaskComplete() {
		HideTransientControls();
	}
	
	public void HideTransientControls() {
		ShowSteerButtons(false);
		ShowDriftButtons(false);
		ShowLeftHoldLabel(false);
		ShowRightHoldLabel(false);
		// Leaving drift mode here stops Update from driving the drift buttons and labels; the raw
		// held flags stay, because they follow real input.
		_mansplainingDrift = false;
		_leftDownFirst = false;
		_rightDownFirst = false;
	}
	
	public void HideAll() {
		HideTransientControls();
		ShowMissileGuide(false);
		ShowBoostGuide(false);
	}
	
	// Update is called once per frame
	void Update () {
		if (_mansplainingDrift) {
			// Show control buttons and labels
			ShowLeftDriftButton(!_leftDown && _rightDown && !_playerVehicle.IsDrifting);
			ShowRightDriftButton(_leftDown && !_rightDown && !_playerVehicle.IsDrifting);
			ShowLeftHoldLabel(_leftDownFirst);
			ShowRightHoldLabel(_rightDownFirst);
		}
	}
	
	private void ShowSteerButtons(bool show) {
		ShowLeftSteerButton(show);
		ShowRightSteerButton(show);
	}
	
	private void ShowLeftSteerButton(bool show) {
		if (_leftButton != null) {
			_leftButton.SetActive(show);
		}
	}
	
	private void ShowRightSteerButton(bool show) {
		if (_rightButton != null) {
			_rightButton.SetActive(show);
		}
	}
	
	private void ShowDriftButtons(bool show) {
		ShowLeftDriftButton(show);
		ShowRightDriftButton(show);
	}
	
	private void ShowLeftDriftButton(bool show) {
		if (_leftDriftButton != null) {
			_leftDriftButton.SetActive(show);
		}
	}
	
	private void ShowRightDriftButton(bool show) {
		if (_rightDriftButton != null) {
			_rightDriftButton.SetActive(show);
		}
	}
	
	private void ShowLeftHoldLabel(bool show) {
		if (_leftHoldLabel != null) {
			_leftHoldLabel.SetActive(show);
		}
	}
	
	private void ShowRightHoldLabel(bool show) {
		if (_rightHoldLabel != null) {
			_rightHoldLabel.SetActive(show);
		}
	}
	
	private void ShowMissileGuide(bool show) {
		if (_missileGuide != null) {
			_missileGuide.SetActive(show);
		}
	}
	
	private void ShowBoostGuide(bool show) {
		if (_boostGuide != null) {
			_boostGuide.SetActive(show);
		}
	}
	
	public void MansplainSteering() {
		ShowLeftSteerButton(true);
		ShowRightSteerButton(true);
	}
	
	public void MansplainTakedown() {
		
	}
	
	/// <summary>
	/// This only sets the flag; the drift buttons and labels appear on later Update frames as input
	/// arrives.
	/// </summary>
	public void MansplainDrifting() {
		_mansplainingDrift = true;
	}

	public void MansplainBoost(bool show) {
		ShowBoostGuide(show);
	}

	public void MansplainMissile(bool show) {
		ShowMissileGuide(show);
	}
	
	private static Vector2 InputPositionToCanvas(Vector2 position) {
        // Re-centres the position on a 480 by 320 canvas: (0.5, 0.5) maps to (0, 0) and (0.75,
        // 0.25) maps to (120, -80).
        return new Vector2((position.x - 0.5f) * 480.0f, (position.y - 0.5f) * 320.0f);
    }
	
	private void OnLeftThumb(bool isDown, Vector2 position) {
		_leftDown = isDown;
		// Releasing clears the flag; pressing while the right thumb is already down, or while
		// drifting, leaves it false.
		_leftDownFirst = (!_rightDown && isDown && !_playerVehicle.IsDrifting);
		// The label follows the touch position on both press and release.
		if (_leftHoldLabel != null) {
			_leftHoldLabel.transform.localPosition = InputPositionToCanvas(position);
		}
	}
	
	private void OnRightThumb(bool isDown, Vector2 position) {
		_rightDown = isDown;
		_rightDownFirst = (!_leftDown && isDown  && !_playerVehicle.IsDrifting);
		if (_rightHoldLabel != null) {
			_rightHoldLabel.transform.localPosition = InputPositionToCanvas(position);
		}
	}
}
