/*
 * Counts down from duration each time the screen is entered and hides the screen when the timer
 * reaches zero, choosing a localized 3, 2, 1 or GO label every frame from the time left.
 */
using UnityEngine;

public class CountdownScreen : UIScreen {

	public TypogenicText coundownLabel;

	protected float _timer = 0.0f;
	
	public float duration = 3.0f;
	public float timeScale = 2.0f;
	
	private void OnEnable() {
		sigEnter += StartCountdown;
	}
	
	private void OnDisable() {
		sigEnter -= StartCountdown;
	}
	
	void Update() {
		if (_timer > 0.0f) {
			// timeScale speeds up the count: with duration 3 and timeScale 2, the screen hides
			// after 1.5 real seconds.
			_timer -= Time.deltaTime * timeScale;
			if (_timer <= 0.0f) {
				Debug.Log("COUNTDOWN COMPLETED - HIDING SCREEN");
				Hide();
			}
		}
		if (_timer > 3.0f) {
			coundownLabel.Text = LocalizationManager.Localize("COUNTDOWN_3");
		} else if (_timer > 2.0f) {
			coundownLabel.Text = LocalizationManager.Localize("COUNTDOWN_2");
		} else if (_timer > 1.0f) {
			coundownLabel.Text = LocalizationManager.Localize("COUNTDOWN_1");
		} else {
			coundownLabel.Text = LocalizationManager.Localize("COUNTDOWN_GO");
		}
	}
	
	public void StartCountdown() {
		_timer = duration;
	}
}
