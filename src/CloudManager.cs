/*
 * Holds a static cloud-save enabled flag backed by the "CloudSaveEnabled" pref, which defaults to
 * true.
 */
using System.Collections.Generic;

// --------------------------------------------------------------------------
// DEPENDANCIES:
// - Hyper Casual Prefs Manager V2
// --------------------------------------------------------------------------
public class CloudManager {
	private static List<string> _blacklist = null;

	private static bool _enabled = true;
	public static bool Enabled {
		get {
			return _enabled;
		}
	}

	private static string _prefsId = "CloudSaveEnabled";

	/// <summary>
	/// Until this runs, Enabled reports its field default of true; it subscribes to pref changes so
	/// edits made elsewhere reach SetEnabled.
	/// </summary>
	public static void Init() {
		if(_blacklist == null) {
			_blacklist = new List<string>();
			_blacklist.Add(_prefsId);
			_blacklist.Add("SFX");
			_blacklist.Add("Music");
			_blacklist.Add("VO_GUY");
		}

		PrefsManager.AddChangedSignal(_prefsId, OnEnabledPrefChanged);
		_enabled = PrefsManager.GetBool(_prefsId, true);
	}

	private static void OnEnabledPrefChanged(string id) {
		bool value = PrefsManager.GetBool(_prefsId, true);
		SetEnabled(value);
	}

	// --------------------------------------------------------------------------
	// public methods
	// --------------------------------------------------------------------------
	public static void SetEnabled(bool enable) {
		// If writing the pref raises the changed signal, OnEnabledPrefChanged reads the same value
		// and this check stops a second write.
		if(_enabled != enable) {
			_enabled = enable;
			PrefsManager.SetBool(_prefsId, enable);
		}
	}
}
