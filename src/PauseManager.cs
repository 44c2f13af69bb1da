/*
 * Combines two pause sources into IsPaused: a single game-pause flag toggled by PauseGame and
 * ResumeGame, and a set of named system-pause reasons from AddSystemPause. All state and signals
 * are static, so every instance shares them; sigGamePause and sigSystemPause report each source,
 * while sigPause fires only when the combined value flips.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class PauseManager : SingletonBehaviour<PauseManager> {
	public static Action<bool> sigPause;
	public static Action<bool> sigGamePause;
	public static Action<bool,string> sigSystemPause;
	
	// ----------------------------------------
	// public properties
	// ----------------------------------------
	[SerializeField]
	private static bool _isPaused = false;

	[SerializeField]
	private static bool _isGamePaused = false;

	public static bool IsPaused {
		get {
			return _isPaused;
		}
	}

	public static bool IsGamePaused {
		get {
			return _isGamePaused;
		}
	}

	[SerializeField]
	private static List<string> _systemPauseItems = new List<string>();

	public static bool IsSystemPaused {
		get {
			return _systemPauseItems.Count > 0;
		}
	}

	// ----------------------------------------
	// public methods
	// ----------------------------------------
	public void PauseGame() {
		// Repeated calls are rejected with a warning, so game pause does not nest the way system
		// reasons can.
		if(_isGamePaused) {
			Debug.LogWarning("PauseManager.Pause called when already paused");
			return;
		}

		_isGamePaused = true;

		if(sigGamePause != null) {
			sigGamePause(_isGamePaused);
		}

		UpdateGlobalPaused();
	}

	public void ResumeGame() {
		if(!_isGamePaused) {
			Debug.LogWarning("PauseManager.Resume called when already resumed");
			return;
		}
		
		_isGamePaused = false;
		
		if(sigGamePause != null) {
			sigGamePause(_isGamePaused);
		}

		UpdateGlobalPaused();
	}

	public void OnApplicationPause(bool pause) {
		AddSystemPause("ApplicationPause", pause);
	}

	/// <summary>
	/// Focus and application pause share the "ApplicationPause" reason, so either event can set or
	/// clear it.
	/// </summary>
	private void OnApplicationFocus(bool focus) {
		AddSystemPause("ApplicationPause", !focus);
	}

	public void AddSystemPause(string type, bool pause) {
		// current value
		bool initialValue = PauseManager.IsSystemPaused;

		// is this a new pause?
		if(pause && !_systemPauseItems.Contains(type)) {
			// Each reason is stored once; e.g. with "VideoAd" and "ApplicationPause" both held,
			// removing "VideoAd" leaves the system paused and sigSystemPause stays silent.
			_systemPauseItems.Add(type);
		}
		// is this a resume?
		else if(!pause && _systemPauseItems.Contains(type)) {
			_systemPauseItems.Remove(type);
		}

		// broadcast sigSystemPause if value has changed since being called
		if(initialValue != PauseManager.IsSystemPaused && sigSystemPause != null) {
			sigSystemPause(PauseManager.IsSystemPaused, type);
		}

		UpdateGlobalPaused();
	}

	private void UpdateGlobalPaused() {
		// is current pause state different to what we think it should be
		bool newValue = IsGamePaused || IsSystemPaused;
		if(_isPaused != newValue) {
			_isPaused = newValue;
			
			if(sigPause != null) {
				sigPause(_isPaused);
			}
		}
	}
}
