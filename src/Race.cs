/*
 * Builds one race from a table row of string fields, parsing its numeric settings and linking it
 * to a leaderboard and a best-time stat keyed by the row's Id. Three per-race values (locked flag,
 * best finishing position, mission state) are kept in PrefsManager under keys built from the Id.
 * They are read once in the constructor and then reloaded whenever PrefsManager reports a change
 * to one of those keys. Each setter writes its value back to prefs and raises its signal, but only
 * when the value actually changes.
 */
using System;
using System.Collections.Generic;

public class Race
{
    /// <summary>
    /// Values are implicitly 0, 1 and 2; they are stored in prefs as those ints and cast back when
    /// loaded.
    /// </summary>
    public enum MissionState { NotCompleted = 0, CompletedInSecondOrLower, CompletedInFirstPlace }

    private string _id;
    private int _index;
    private string _world;
    private float _difficulty;
    private float _timeOfDay;
    private float _length;
    private int _seed;
    private int _prizeMoney;
    private int _numCompetitors;
    private bool _inDemo;

    private StatInstance _bestTimeStat;
    private LeaderboardProxy _leaderboard;

    /// <summary>
    /// Starts true, and the prefs read also defaults to true, so a race with no stored entry counts
    /// as locked.
    /// </summary>
    private bool _locked = true;
    private MissionState _missionStatus;
    private string _missionTaskId;
    private int _missionPrize;

    /// <summary>
    /// -1 means no position is recorded; it matches the default used when reading the prefs value.
    /// </summary>
    private int _bestPosition = -1;

    /// <summary>
    /// Listeners are invoked with this race only after the matching field has changed; nothing can
    /// be subscribed during construction, so the initial prefs load notifies no one.
    /// </summary>
    public Action<Race> sigLockedChanged;
    public Action<Race> sigBestTimeChanged;
    public Action<Race> sigBestPositionChanged;
    public Action<Race> sigMissionStatusChanged;

	private string _lockedPrefsId;
	private string _bestPositionPrefsId;
	private string _missionStatusPrefsId;

	public Race(Dictionary<string, string> row)
    {
        _id = row["Id"];
        _world = row["World"];
        // The source value is scaled down by ten, so a row value of "7" gives a difficulty of 0.7.
        _difficulty = float.Parse(row["Difficulty"]) / 10f;
        _timeOfDay = float.Parse(row["TimeOfDay"]);
        _length = float.Parse(row["Length"]);
        _seed = int.Parse(row["Seed"]);
        _prizeMoney = int.Parse(row["PrizeMoney"]);
        _numCompetitors = int.Parse(row["NumCompetitors"]);
        _missionTaskId = row["MissionTask"];
        _missionPrize = int.Parse(row["MissionPrize"]);
        // Only the exact string "Yes" marks the race as in the demo; any other text, including
        // "yes", gives false.
        _inDemo = (row["InDemo"] == "Yes");

        _leaderboard = SocialManager.Instance.GetLeaderboard("LB_" + _id);
        _bestTimeStat = StatsManager.Instance.GetStatInstanceById("LIFETIME.STAT_LB_" + _id);
        // Forwards stat changes to sigBestTimeChanged so listeners only need to watch the race.
        _bestTimeStat.sigOnChanged += OnBestTimeChanged;

		_lockedPrefsId = "LOCKED_" + _id;
		// Each key is assigned just before its load call, because OnPrefsValueChanged matches the
		// id against these fields.
		OnPrefsValueChanged(_lockedPrefsId);
		_bestPositionPrefsId = "BEST_POSITION_" + _id;
		OnPrefsValueChanged(_bestPositionPrefsId);
		_missionStatusPrefsId = "MISSION_" + _id;
		OnPrefsValueChanged(_missionStatusPrefsId);

		// Registered after the initial loads, so later changes to any of the three keys route back
		// through OnPrefsValueChanged.
		PrefsManager.AddChangedSignal(_lockedPrefsId, OnPrefsValueChanged);
		PrefsManager.AddChangedSignal(_bestPositionPrefsId, OnPrefsValueChanged);
		PrefsManager.AddChangedSignal(_missionStatusPrefsId, OnPrefsValueChanged);
	}

    public string Id { get { return _id; } }
    public int Index { get { return _index; } set { _index = value; } }
    public string World { get { return _world; } }
    public float Difficulty { get { return _difficulty; } }
    public float TimeOfDay { get { return _timeOfDay; } }
    public float Length { get { return _length; } }
    public int Seed { get { return _seed; } }
    public int PrizeMoney { get { return _prizeMoney; } }
    public int NumCompetitors { get { return _numCompetitors; } }
    public bool InDemo { get { return _inDemo; } }
    public StatInstance BestTimeStat { get { return _bestTimeStat; } }
    public LeaderboardProxy Leaderboard { get { return _leaderboard; } }
    public bool IsLocked { get { return _locked; } }
    public int BestPosition { get { return _bestPosition; } }

    public MissionState MissionStatus { get { return _missionStatus; } }
    /// <summary>
    /// True for both completed states, and for any other nonzero int read back from prefs.
    /// </summary>
    public bool IsMissionComplete { get { return _missionStatus != MissionState.NotCompleted; } }
    public string MissionTaskId { get { return _missionTaskId; } }
    public int MissionPrize { get { return _missionPrize; } }


    public bool IsBestTimeSet { get { return _bestTimeStat.HasBeenSet; } }
    public float BestTime { get { return _bestTimeStat.Value; } }


    /// <summary>
    /// True only when a leaderboard exists and reports a non-empty friend user name.
    /// </summary>
    public bool IsFriendTimeSet { get { return _leaderboard != null && !string.IsNullOrEmpty(_leaderboard.FriendUserName); } }
    public string FriendUserName { get { return _leaderboard.FriendUserName; } }
    /// <summary>
    /// The leaderboard score is scaled by 0.01, so a friend score of 12345 reads as 123.45.
    /// </summary>
    public float FriendTime { get { return _leaderboard.FriendScore * 0.01f; } }

	/// <summary>
	/// An id matching none of the three keys is ignored; a matching one is re-read with the same
	/// default its field starts with and applied through the setter.
	/// </summary>
	private void OnPrefsValueChanged(string id)
	{
		if (id == _lockedPrefsId)
		{
			bool locked = PrefsManager.GetSecuredBool (_lockedPrefsId, true);
			SetLocked(locked);
		}

		if (id == _bestPositionPrefsId)
		{
			int position = PrefsManager.GetSecuredInt (_bestPositionPrefsId, -1);
			SetBestPosition(position);
		}

		if (id == _missionStatusPrefsId)
		{
			int status = PrefsManager.GetSecuredInt (_missionStatusPrefsId, 0);
			// The stored int is cast without a range check.
			SetMissionStatus((MissionState)status);
		}
	}

	private void OnBestTimeChanged(StatInstance statInstance, float value)
    {
        if (sigBestTimeChanged != null)
            sigBestTimeChanged(this);
    }

	public void SetLocked(bool locked)
    {
        if (_locked != locked)
        {
            // The field is updated before the prefs write, so if that write leads back into
            // OnPrefsValueChanged, the equality check stops a second update.
            _locked = locked;
            PrefsManager.SetSecuredBool("LOCKED_" + _id, _locked);
            if (sigLockedChanged != null)
                sigLockedChanged(this);
        }
    }

	public void SetBestPosition(int bestPosition)
    {
        if (_bestPosition != bestPosition)
        {
            _bestPosition = bestPosition;
            PrefsManager.SetSecuredInt("BEST_POSITION_" + _id, bestPosition);
            if (sigBestPositionChanged != null)
                sigBestPositionChanged(this);
        }
    }

	public void SetMissionStatus(MissionState missionStatus)
    {
        if (_missionStatus != missionStatus)
        {
            _missionStatus = missionStatus;
            // Stored as the enum's int value, the form OnPrefsValueChanged casts back.
            PrefsManager.SetSecuredInt("MISSION_" + _id, (int)missionStatus);
            if (sigMissionStatusChanged != null)
                sigMissionStatusChanged(this);
        }
    }
}
