/*
 * Keeps the best value of one lifetime stat as a leaderboard score, stores it in secured prefs and
 * reports it to the platform leaderboard. The constructor reads a CSV row, subscribes to the
 * stat's change signal and restores any saved score. Each stat change then goes through Update and
 * SubmitScore, which accept only a better value, save it, mark it dirty and report it when the
 * local user is authenticated. The dirty flag is persisted so an unsent score can be sent later,
 * and after friends' scores load, UpdateFriendScore picks the first entry that beats the local
 * score.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;

[Serializable]
public class LeaderboardProxy {

    [SerializeField]
    private string _id;

    [SerializeField]
    private string _platformId; // platform leaderboard id

    [SerializeField]
    private string _prefsKey;

    [SerializeField]
    private StatInstance _statInstance;

    [SerializeField]
    private LeaderboardFormat _format;

    [SerializeField]
    private bool _ascending;

    [SerializeField]
    private bool _hasBeenSet;

    [SerializeField]
    private int _value;

    [SerializeField]
    private bool _isNetworkDirty;

    [SerializeField]
    private string _friendUserName;

    [SerializeField]
    private long _friendScore;

    /// <summary>
    /// Raised by UpdateFriendScore only when the friend score to beat changes.
    /// </summary>
    public Action<LeaderboardProxy> sigFriendScoreChanged;

    /// <summary>
    /// Null when the row has no GooglePlay id; LoadScores, Log, GetUserIds and UpdateFriendScore
    /// then return early or report failure.
    /// </summary>
    private ILeaderboard _leaderboard;

    public LeaderboardProxy(Dictionary<string, string> row) {
        _id = row["Id"];
        _platformId = row["GooglePlay"];
        // Ascending means lower values rank better, which is how CheckScore compares them.
        _ascending = row["Ascending"] == "yes" ? true : false;

        _format = (LeaderboardFormat)Enum.Parse(typeof(LeaderboardFormat), row["Format"]);

        // The next line subscribes to the returned instance, so the stat has to resolve in
        // StatsManager under the LIFETIME. prefix before any proxy is built.
        string statId = "LIFETIME." + row["StatId"];
        _statInstance = StatsManager.Instance.GetStatInstanceById(statId);
        _statInstance.sigOnChanged += OnStatChanged;

        if (!string.IsNullOrEmpty(_platformId)) {
            _leaderboard = Social.CreateLeaderboard();
            _leaderboard.id = _platformId;
        } else {
            _leaderboard = null;
            
        }

        _prefsKey = "Leaderboard." + _id;

        // The saved dirty flag is restored first so an unsent score stays marked. _hasBeenSet is
        // raised so SubmitScore compares the saved value with the current _value, and the value is
        // not reported to the server.
        if (PrefsManager.HasKey(_prefsKey)) {
            _hasBeenSet = true;
            SetNetworkDirty(PrefsManager.GetSecuredBool(_prefsKey + ".NetworkDirty", true));

            var value = PrefsManager.GetSecuredInt(_prefsKey);
            SubmitScore(value, false);
        }

        // Clearing the flag makes the next accepted value count as the first, so the stat's
        // current value below is taken even if it is worse than the restored score.
        _hasBeenSet = false;
        OnStatChanged(_statInstance, _statInstance.Value);
    }

    public string Id {
        get { return _id; }
    }

    public string StatId {
        get { return _statInstance.Id; }
    }

    public bool HasBeenSet {
        get { return _hasBeenSet; }
    }

    public int Value {
        get { return _value; }
    }

    public bool IsNetworkDirty {
        get { return _isNetworkDirty; }
    }

    public string FriendUserName {
        get { return _friendUserName; }
    }

    public long FriendScore {
        get { return _friendScore; }
    }

    private void OnStatChanged(StatInstance statInstance, float value) {
        Update();
    }

    /// <summary>
    /// Returns true when nothing has been set yet, otherwise only when value strictly beats _value:
    /// lower when ascending, higher when not. Equal values never count as better; with _value 40
    /// and descending order, 40 is rejected and 41 accepted.
    /// </summary>
    private bool CheckScore(float value) {
        bool isBetter = false;
        if (!_hasBeenSet) {
            isBetter = true;
        } else if (_ascending) {
            isBetter = value < _value;
        } else {
            isBetter = value > _value;
        }
        return isBetter;
    }

    /// <summary>
    /// Does nothing until the stat has been set. The float is truncated to int, and
    /// TimeMilliseconds stats are first scaled by 100, so 12.345 becomes 1234.
    /// </summary>
    public void Update() {
        if (_statInstance.HasBeenSet) {
            int value = (int)_statInstance.Value;
            if (_format == LeaderboardFormat.TimeMilliseconds) {
                value = (int)(_statInstance.Value * 100);
            }
            SubmitScore(value, true);
        }
    }

    /// <summary>
    /// Values that are worse or equal are dropped with no side effects. An accepted value is saved
    /// at once. With reportToServer it is marked dirty before the send attempt, so a failed or
    /// unauthenticated send is picked up by SocialManager after authentication.
    /// </summary>
    public void SubmitScore(int value, bool reportToServer) {
        if (CheckScore(value)) {
            _hasBeenSet = true;
            _value = value;
            PrefsManager.SetSecuredInt(_prefsKey, value);

            if (reportToServer) {
                SetNetworkDirty(true);

                if (Social.localUser.authenticated) {
                    ReportToServer();
                }
            }
            UpdateFriendScore();
        }
    }

    /// <summary>
    /// Requests all-time friend scores, which _leaderboard.scores then holds for Log, GetUserIds
    /// and UpdateFriendScore. With no platform leaderboard the callback gets false and no request
    /// is made.
    /// </summary>
    public void LoadScores(Action<bool> callback) {
        if (_leaderboard != null) {
            Debug.Log("Requesting leaderboard scores for " + _id + "(" + _platformId + ")");
            _leaderboard.userScope = UserScope.FriendsOnly;
            _leaderboard.timeScope = TimeScope.AllTime;
            _leaderboard.LoadScores(callback);
        } else {
            if (callback != null) {
                callback(false);
            }
        }
    }

    public void Log() {
        if (_leaderboard == null) {
            Debug.LogFormat("No platform online leaderboard for {0}", _id);
            return;
        }

        IScore[] scores = _leaderboard.scores;
        Debug.Log("Received " + scores.Length + " scores for " + _id + "(" + _platformId + ")");
        if (scores.Length > 0) {
            string message = "Leaderboard:\n";
            for (int i = 0; i < scores.Length; i++) {
                IScore score = scores[i];
                message += "\t" + score.leaderboardID + " "
                    + score.userID + " "
                    + score.formattedValue + " "
                    + score.date + "\n";
            }
            Debug.Log(message);
        }

    }

    /// <summary>
    /// Appends each score's user id to the shared list and skips ids already in it, so several
    /// leaderboards can fill one list without duplicates.
    /// </summary>
    public void GetUserIds(List<string> userIds) {
        if (_leaderboard == null) {
            return;
        }

        IScore[] scores = _leaderboard.scores;
        if (scores.Length > 0) {
            for (int i = 0; i < scores.Length; i++) {
                IScore score = scores[i];

                if (!userIds.Contains(score.userID)) {
                    userIds.Add(score.userID);
                }
            }
        }
    }

    /// <summary>
    /// Takes the first loaded score that CheckScore says beats the local value and looks up its
    /// name through SocialManager, whose profiles must already be loaded for the name to resolve.
    /// If no score beats it, the score stays the same and nothing changes.
    /// </summary>
    public void UpdateFriendScore() {
        string userName = null;
        long lastFriendScore = _friendScore;

        if (_leaderboard == null || _leaderboard.scores == null || _leaderboard.scores.Length == 0) {
            return;
        }

        for (int i = 0; i < _leaderboard.scores.Length; i++) {
            IScore score = _leaderboard.scores[i];
            if (CheckScore(score.value)) {
                userName = SocialManager.Instance.GetUserName(score.userID);
                lastFriendScore = score.value;
                break;
            }
        }

        // In the editor the result is overridden with a fixed name and a score one step better
        // than the local value, so 50 gives 49 when ascending and 51 otherwise.
        if (Application.isEditor) {
            userName = "BillBob McFakePerson";
            lastFriendScore = _value + (_ascending ? -1 : 1);
        }

        // Only a changed score stores the name and raises the signal; a new name with an equal
        // score is not applied.
        if (_friendScore != lastFriendScore) {
            _friendScore = lastFriendScore;
            _friendUserName = userName;
            if (sigFriendScoreChanged != null) {
                sigFriendScoreChanged(this);
            }
        }
    }

    /// <summary>
    /// The flag is persisted under the prefs key plus .NetworkDirty so the constructor can restore
    /// it on the next run.
    /// </summary>
    public void SetNetworkDirty(bool isNetworkDirty) {
        _isNetworkDirty = isNetworkDirty;
        PrefsManager.SetSecuredBool(_prefsKey + ".NetworkDirty", isNetworkDirty);
    }

    /// <summary>
    /// Sends the current best _value. Only a successful callback clears the dirty flag, so a
    /// failure leaves it set for the next UpdateLeaderboardsOnServer pass.
    /// </summary>
    public void ReportToServer() {
        if (string.IsNullOrEmpty (_platformId)) {
            return;
        }
        Debug.Log ("Reporting " + _value.ToString () + " to online leaderboard'" + _id + "' (PlatformId=" + _platformId + ")");

        if (_platformId.Length > 0) {
            Social.ReportScore (_value, _platformId, (bool result) => {
                if (result) {
                    Debug.Log ("Successfully reported leaderboard value for '" + _id + "' (PlatformId=" + _platformId + ")");
                    SetNetworkDirty (false);
                } else {
                    Debug.Log ("Failed to report leaderboard value for '" + _id + "' (PlatformId=" + _platformId + ")");
                }
            });
        }
    }
}
