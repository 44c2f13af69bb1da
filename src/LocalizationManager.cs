/*
 * Loads string tables from CSV assets, each row having an "id" column and one column per language,
 * and serves id-to-text lookups through the static Localize helpers. OnEnable parses every CSV
 * into _rows, collects the language columns and picks a code from the system language; Update then
 * applies it through SetLanguage, which rebuilds the lookup and raises sigLanguageChanged. It runs
 * in edit mode as well.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[ExecuteInEditMode]
public class LocalizationManager : SingletonBehaviour<LocalizationManager> {
	public enum LocalizeOption {
		Default,
		SpacesForNewLines
	}
	// ----------------------------------------
	// signals
	// ----------------------------------------
	public static Action sigLanguageChanged;

	// ----------------------------------------
	// public properties
	// ----------------------------------------
	public List<TextAsset> csvFiles = new List<TextAsset>();

	/// <summary>
	/// Requested language code; Update pushes it into SetLanguage every frame, so a change made in
	/// the inspector or in OnEnable takes effect on the next Update.
	/// </summary>
	[SerializeField]
	private string language = "en-US";

	// ----------------------------------------
	// private properties
	// ----------------------------------------
	private string _language;

	[SerializeField]
	private List<string> _languages = new List<string>();

	public string Language {
		get {
			return _language;
		}
	}

	public List<string> Languages {
		get {
			return _languages;
		}
	}
	// ----------------------------------------
	// private fields
	// ----------------------------------------
	private List<Dictionary<string,string>> _rows = new List<Dictionary<string, string>>();
	private Dictionary<string,string> _lookup = new Dictionary<string, string>();

	// ----------------------------------------
	// public methods
	// ----------------------------------------
	protected void OnEnable() {
		if(_instance == null) {
			_instance = this;
		}

		ReloadLanguages();

		// Languages not listed fall back to "en-US"; these codes have to match CSV column headers,
		// otherwise RebuildLookup falls back per row to the first language column.
		switch(Application.systemLanguage) {
			case SystemLanguage.French:
				language = "fr";
				break;

			case SystemLanguage.German:
				language = "de";
				break;
				
			case SystemLanguage.Spanish:
				language = "es";
				break;

			case SystemLanguage.Italian:
				language = "it";
				break;

			case SystemLanguage.Polish:
				language = "pl";
				break;

			case SystemLanguage.Russian:
				language = "ru";
				break;

			case SystemLanguage.ChineseSimplified:
			case SystemLanguage.Chinese:
				language = "zh simp";
				break;

			case SystemLanguage.ChineseTraditional:
				language = "zh trad";
				break;
			
			case SystemLanguage.Portuguese:
				language = "pt-Br";
				break;
				
			case SystemLanguage.Japanese:
				language = "ja";
				break;

			default:
				language = "en-US";
				break;
		}
	}

	protected void OnDisable() {
		_lookup.Clear();
	}

	private void Update() {
		SetLanguage(language);
	}

	public void SetLanguage(string language) {
		// Comparing against _language makes repeated calls from Update do nothing after the first;
		// writing this.language too keeps Update from reverting a language set by code.
		if(_language != language) {
			this.language = language;
			_language = language;
			this.RebuildLookup();
			
			if(sigLanguageChanged != null) {
				sigLanguageChanged();
			}
		}
	}

	public void NextLanguage() {
		if(_languages.Count > 1) {
			// IndexOf returns -1 when the current language is not listed, giving index 0; e.g.
			// with [en-US, fr, de] and current de, (2 + 1) % 3 = 0 selects en-US.
			int index = (_languages.IndexOf(_language) + 1) % _languages.Count;
			SetLanguage(_languages[index]);
		}
	}

	// --------------------------------------------------------------------------
	// protected methods
	// --------------------------------------------------------------------------
	private void ParseCSVText(string csvText) {
		// parse CSV
		CSVTools.ParseCSV(csvText, _rows);
		
		// find languages present, and store in _languages
		for(int i = 0; i < _rows.Count; i++) {
			// Language columns come only from the keys of the first row in _rows, skipping "id".
			if(i == 0) {
				Dictionary<string, string>.KeyCollection keys = _rows[i].Keys;
				foreach(string k in keys) {
					if(k == "id") {
						// ignore
					}
					else if(!_languages.Contains(k)) {
						_languages.Add(k);
					}
				}
			}
		}
	}

	private void ReloadLanguages() {
		// clear fields
		_languages.Clear();
		_rows.Clear();
		
		// Rows from all CSV files accumulate in one list; a later row with an id already seen
		// overwrites the earlier one in the lookup.
		for(int j = 0; j < csvFiles.Count; j++) {
			if(csvFiles[j] == null) {
				continue;
			}
			
			ParseCSVText(csvFiles[j].text);
		}
		
		RebuildLookup();
	}
	
	private void RebuildLookup() {
		// build the id -> string lookup
		_lookup.Clear();
		for(int i = 0; i < _rows.Count; i++) {
			string id = _rows[i]["id"];
			string localized;
			// A row without the requested language takes its text from the first listed language
			// column and logs an error.
			if(!_rows[i].ContainsKey(language)) {
				Debug.LogErrorFormat("No {0} translation for {1}!", language, id);
				localized = _rows[i][_languages[0]];
			}
			else {
				localized = _rows[i][language];
			}
			
			localized = PrepareForDisplay(localized);
						
			_lookup[id] = localized;
		}
	}

	private string PrepareForDisplay(string value) {
		// The <nl> token in CSV text becomes a real newline.
		value = value.Replace("<nl>","\n");
		return value;
	}

	private bool HasKeyInternal(string id) {
		if(!enabled) {
			return false;
		}
		
		bool found = _lookup.ContainsKey(id);
		return found;
	}

	public string LocalizeInternal(string id) {
		if(!enabled || id == string.Empty) {
			return id;
		}
		
		if(_lookup.ContainsKey(id)) {
			return _lookup[id];
		}
		else {
			Debug.LogError("Missing localization id " + id);
		}
		
		return id;
	}

	/// <summary>
	/// Reads _rows directly instead of the lookup, so any language can be fetched without
	/// switching; it ignores enabled, scans linearly and returns the first row that has both the id
	/// and the language.
	/// </summary>
	public string LocalizeForLanguage(string id, string language, LocalizeOption localizeOption = LocalizeOption.Default) {
		if(id == string.Empty) {
			return id;
		}

		for(int i = 0; i < _rows.Count; i++) {
			if(_rows[i]["id"] == id && _rows[i].ContainsKey(language)) {
				string localized = _rows[i][language];
				localized = PrepareForDisplay(localized);
				// Applied after the <nl> conversion, so those tokens become spaces too.
				if(localizeOption == LocalizeOption.SpacesForNewLines) {
					localized = localized.Replace('\n', ' ');
				}
				return localized;
			}
		}
		
		Debug.LogErrorFormat("No {0} translation for {1}!", language, id);
		return id;
	}

	// --------------------------------------------------------------------------
	// static methods
	// --------------------------------------------------------------------------
	public static bool HasKey(string id) {
		if(LocalizationManager.Instance != null) {
			return LocalizationManager.Instance.HasKeyInternal(id);
		}

		return false;
	}

	public static string Localize(string id) {
		if(LocalizationManager.Instance != null) {
			return LocalizationManager.Instance.LocalizeInternal(id);
		}

		return id;
	}

	public static string LocalizeFormat(string id, params object[] args) {
		if(LocalizationManager.Instance != null) {
			// The localized text, or the id itself when it is missing, is used as the format
			// string.
			return string.Format(LocalizationManager.Instance.LocalizeInternal(id), args);
		}
		
		return id;
	}
}
