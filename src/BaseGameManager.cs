/*
 * Base for game managers: SetGameInitialised sets a static flag shared by all instances and raises
 * the static sigGameInitialised signal.
 */
using UnityEngine;
using System;

public class BaseGameManager : MonoBehaviour {
	public Action sigQuitToMenu;

	public static Action sigGameInitialised;

	protected static bool _isGameInitialised = false;

	public static bool IsGameInitialised {
		get {
			return _isGameInitialised;
		}
	}

	protected virtual void Awake() {
	}

	protected void SetGameInitialised() {
		_isGameInitialised = true;
		if(sigGameInitialised != null) {
			sigGameInitialised();
		}
	}
}
