using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.GameCenter;

[Serializable]
public class AchievementProxy {
	public string id;
	public string id_Platform;

	// desplay strings
	[SerializeField]
	private string _title;

	// used to inform the user of what is required to earn the achievement
	[SerializeField]
	private string _descPre;

	// tells the user what they have achieved by earning the achievement
	[SerializeField]
	private string _descPost;

	// some platforms support achievement points.  our storage solution also supports the achievement
	// so we use the system for consistancy.
	public int points;

	// some achievements should exist solely on the off case that they are earned.  Especially those you may be able
	// to earn by mashing buttons or shaking your device.  we don't want the users immediately seeing these as
	// goals to look out for during play ie. achieve the "Undead" zombies trophy by jammming through the general
	// population of zombies really fast
	public bool hidden;

	// achievements can optionally display an icon to the user
	[SerializeField]
	private Sprite _icon;

	public string Title {
		get {
			return _title;
		}
	}
	
	public string DescPre {
		get {
			return _descPre;
		}
	}

	public string DescPost {
		get {
			return _descPost;
		}
	}

	public Sprite Icon {
		get {
			return _icon;
		}
	}

	// true if the achievement has been earned.
	[SerializeField]
	private bool _isEarned = false;
	public bool IsEarned {
		get {
			return _isEarned;
		}
	}

	// the achievements operate though "stats".  StatInstance is a combination of both these concepts,
	// as the stat defines what id it is, and the instance holds the value of the stat as well.
	// list of stats that we will monitor to decide if this achievement has been earned.
	// must beed the same length as targetValues.
	public List<StatInstance> stats = new List<StatInstance>();

	// target value for stat when we will consider this achievement earned.
	// must be the same length as stats.
	public List<float> targetValues = new List<float>();

	public Action<AchievementProxy> sigEarned;
	private IAchievement _achievement;

	[SerializeField]
	private bool _isNetworkDirty = false;
	public bool IsNetworkDirty {
		get {
			return _isNetworkDirty;
		}
	}

	public AchievementProxy(Dictionary<string, string> row) {
		_achievement = Social.CreateAchievement();
		// Runs before id_Platform is assigned below, so the platform achievement gets the field's
		// value from before the row was read.
		_achievement.id = id_Platform;

		this.id = row["id"];
		this.id_Platform = row["GooglePlay"];


		// These fields hold localization ids, not display text; SetEarned passes them through
		// LocalizationManager.
		_title = id;
		_descPre = id + "_PRE_DESC";
		_descPost = id + "_POST_DESC";
		// int.Parse throws on an empty or non-numeric points cell, which stops the whole
		// constructor.
		points = int.Parse(row["points"]);

		// determine the stats we will be monitoring
		string[] statIds = row["statIds"].Split(',');
		this.stats.Clear();
		for (int i = 0; i < statIds.Length; i++) {
			string statId = statIds[i];
			if(string.IsNullOrEmpty(statId)) {
				continue;
			}

			StatInstance statInstance = StatsManager.Instance.GetStatInstanceById(statId);

			if (statInstance == null) {
				// error, we cant locate the required statistic
				Debug.LogError("Achievement '" + this.id + "' unable to find required statistic '" + statId + "'");
				// Stops at the first stat it cannot find, so any later stats are not watched; the
				// count check below reports the mismatch and Check never awards it.
				break;
			} else {
				// Subscribes to the stat for the lifetime of the stat instance; nothing here
				// unsubscribes.
				statInstance.sigOnChanged += OnStatChanged;
				this.stats.Add(statInstance);
			}
		}

		// determine the target values
		this.targetValues.Clear();
		string[] values = row["targetValues"].Split(',');
		for(int i = 0; i < values.Length; i++) {
			string val = values[i];
			if(string.IsNullOrEmpty(val)) {
				continue;
			}
			
			this.targetValues.Add(float.Parse(val, CultureInfo.InvariantCulture));
		}
		
		// some sanity checks
		if(this.stats.Count != this.targetValues.Count) {
			Debug.LogError("Achievement '" + this.id + "' number of target values(" + this.targetValues.Count + ") != number of target statistic ids (" + this.stats.Count + ")");
		}

		// Restores the earned and dirty flags from secured prefs after the row data is read, since
		// both keys depend on id.
		this.Init();
	}

	public void Init() {
		_isEarned = PrefsManager.GetSecuredBool("Achievement." + id, false);
		_isNetworkDirty = PrefsManager.GetSecuredBool("Achievement." + id + ".NetworkDirty", false);
	}

	public void OnStatChanged(StatInstance stat, float value) {
		// already earned
		if(_isEarned) {
			// do nothing
		}
		else {
			this.Check();
		}
	}

	public void SetEarned(bool isEarned) {
		if(_isEarned != isEarned) {
			_isEarned = isEarned;
			PrefsManager.SetSecuredBool("Achievement." + id, _isEarned);
		
			if(_isEarned) {
				string title = LocalizationManager.Localize(_title);
				string desc = LocalizationManager.Localize(_descPost);
				Debug.Log("Achievement unlocked! " + id + " " + title + ": " + desc);

				if(sigEarned != null) {
					sigEarned(this);
				}
			}
		}
	}
	
	public void SetNetworkDirty(bool isNetworkDirty) {
		if(_isNetworkDirty != isNetworkDirty) {
			_isNetworkDirty = isNetworkDirty;
			PrefsManager.SetSecuredBool("Achievement." + id + ".NetworkDirty", _isNetworkDirty);
		}
	}

	// returns true if the achievement has been earned.
	public bool Check() {
		if(_isEarned) {
			// already earned
			return true;
		}

		// a stat that could not be found can never be met
		if (this.stats.Count != this.targetValues.Count) {
			return false;
		}

		for (int i = 0; i < this.stats.Count; i++) {
			StatInstance statInstance = this.stats[i];
			float value = this.targetValues[i];

			// Every listed stat must be met, so one unset stat blocks the achievement. Stat types
			// other than Max, Total or Min are not checked at all.
			if (!statInstance.HasBeenSet) {
				// no value specified
				return false;
			}

			// check value
			if (statInstance.StatType == Stat.Type.Max || statInstance.StatType == Stat.Type.Incremental) {
				// wait to achieve a value bigger or equal to the target value
				if (statInstance.Value < value) {
					// not far enough yet
					return false;
				}
			}
			else if (statInstance.StatType == Stat.Type.Min) {
				// wait to achieve a value less or equal to the taret value
				if (statInstance.Value > value) {
					// not low enough yet
					return false;
				}
			}
		}

		// when we get here, we have earned the achievement.
		SetEarned(true);
		// Marked dirty so the unlock is kept until ReportToServer succeeds; the flag survives
		// restarts through prefs.
		SetNetworkDirty(true);
		return true;
	}

	// this should be called once early on when we detect the network connection
	// is available.
	public void ReportToServer() {
		Debug.Log("Reporting achievement '" + id + "' to server");
		
		// An empty platform id skips reporting, so the dirty flag is never cleared for that
		// achievement.
		if(id_Platform.Length > 0) {
			// Reports 100 percent because these achievements are only ever all-or-nothing here; a
			// failed report leaves the flag set for another try.
			Social.ReportProgress(id_Platform, 100.0f, (bool result) => {
				if(result) {
					Debug.Log("Successfully reported achievement progress for '" + id + "' (PlatformId=" + id_Platform + ")");
					SetNetworkDirty(false);
				}
				else {
					Debug.Log("Failed to report achievement or '" + id + "' (PlatformId=" + id_Platform + ")");	
				}
			});
		}
	}
}
