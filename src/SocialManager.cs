/*
 * Sets up Google Play Games as the social platform, builds achievement and leaderboard proxies
 * from CSV assets and keeps them in step with the server. Awake loads both lists and then starts
 * authentication, and a successful sign-in pushes the entries still marked dirty. Leaderboard
 * score loads are counted down: after the last one, the profiles of all listed players are fetched
 * and each leaderboard recomputes the friend score to beat. It also looks up user names and
 * leaderboards by id and opens the platform UIs, signing in first when needed.
 */
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms.GameCenter;
using GooglePlayGames;
using GooglePlayGames.BasicApi;

public class SocialManager : SingletonBehaviour <SocialManager> {

    public TextAsset achievementsCSVFile;
    public TextAsset leaderboardsCSVFile;

    public Texture2D achievementIcon;
    public Texture2D leaderboardIcon;
    
    [SerializeField]
    private List <AchievementProxy> _achievements = new List<AchievementProxy> ();
    [SerializeField]
    private List <LeaderboardProxy> _leaderboards = new List<LeaderboardProxy> ();

    private IUserProfile[] _userProfiles;

    public static Action <AchievementProxy> sigAchievementEarned;

    protected override void Awake() {
        base.Awake();
        // a duplicate has deactivated itself and must not set up the platform again
        if (_instance != this) {
            return;
        }

        // Leaderboard proxies read their stats from StatsManager in their constructors, so setup
        // stops here when it is missing.
        if (StatsManager.Instance == null) {
            Debug.LogError ("StatsManager not initialised before SocalManager!");
            return;
        }

        PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder().Build();
        // Activate the Google Play Games platform
        PlayGamesPlatform.InitializeInstance(config);
        PlayGamesPlatform.DebugLogEnabled = true;
        PlayGamesPlatform.Activate();

        // Both lists are filled before authentication starts, so ProcessAuthentication finds the
        // entries to push.
        LoadAchievements();
        LoadLeaderboards();
        Authenticate();
    }

    void LoadLeaderboards() {
        if (leaderboardsCSVFile == null) {
            return;
        }

        List<Dictionary<string, string>> csvData = new List<Dictionary<string, string>>();
        CSVTools.ParseCSV(leaderboardsCSVFile.text, csvData);
        // Each row becomes one proxy, which also restores its saved score and hooks its stat.
        foreach (Dictionary<string, string> row in csvData) {
            LeaderboardProxy leaderboard = new LeaderboardProxy(row);
            _leaderboards.Add(leaderboard);
        }
    }


    void LoadAchievements() {
        if (achievementsCSVFile == null) {
            return;
        }

        List<Dictionary<string, string>> csvData = new List<Dictionary<string, string>> ();
        CSVTools.ParseCSV(achievementsCSVFile.text, csvData);
        // Each achievement is wired to OnAchievementEarned, so earning one reports and signals in
        // a single place.
        foreach (Dictionary<string, string> row in csvData) {
            AchievementProxy achievement = new AchievementProxy (row);
            achievement.sigEarned += OnAchievementEarned;
            _achievements.Add (achievement);
        }
    }

    /// <summary>
    /// Linear search that returns the first match or null; SetAchievementEarned ignores unknown
    /// ids.
    /// </summary>
    private AchievementProxy FindAchievement (string id) {
        AchievementProxy result = null;
        for (int i = 0; i < _achievements.Count; i++) {
            if (_achievements [i].id == id) {
                result = _achievements [i];
                break;
            }
        }
        return result;
    }

    public void SetAchievementEarned (string id) {
        AchievementProxy achievement = FindAchievement (id);
        if (achievement != null) {
            achievement.SetEarned(true);
        }
    }

    /// <summary>
    /// When the user is not signed in, the earning is only signalled here.
    /// UpdateAchievementsOnServer sends it later if the proxy still reports itself network dirty.
    /// </summary>
    void OnAchievementEarned (AchievementProxy achievement) {
        if (Social.localUser.authenticated) {
            achievement.ReportToServer ();
        }

        if (sigAchievementEarned != null) {
            sigAchievementEarned (achievement);
        }
    }

    public void UpdateAchievementsOnServer () {
        for (int i = 0; i < _achievements.Count; i++) {
            AchievementProxy achievement = _achievements [i];

            if (achievement.IsEarned && achievement.IsNetworkDirty) {
                achievement.ReportToServer ();
            }
        }
    }

    void UpdateLeaderboardsOnServer() {
        for (int i = 0; i < _leaderboards.Count; i++) {
            LeaderboardProxy leaderboard = _leaderboards[i];

            // Leaderboards with a value of 0 or below are not sent, even when dirty.
            if (leaderboard.Value > 0 && leaderboard.IsNetworkDirty) {
                leaderboard.ReportToServer();
            }
        }
    }

    public void Authenticate () {
        Social.localUser.Authenticate (ProcessAuthentication);
    }

    /// <summary>
    /// A failed sign-in leaves dirty entries as they are; the next successful Authenticate call
    /// sends them.
    /// </summary>
    void ProcessAuthentication (bool success) {
        if (success) {
            Debug.Log ("Authenticated, updating leaderboards");
            UpdateLeaderboardsOnServer();
            Debug.Log("Authenticated, updating achievements");
            UpdateAchievementsOnServer ();
        } else {
            Debug.Log ("Failed to authenticate " + Social.localUser.state);
        }
    }

    /// <summary>
    /// Countdown of outstanding leaderboard score requests. Only the callback that brings it to
    /// zero collects ids and loads profiles, whatever each call's success value.
    /// </summary>
    int _leaderboardScoresRequested;

    void OnLeaderboardScoresLoaded(bool success) {
        _leaderboardScoresRequested--;

        if (_leaderboardScoresRequested == 0) {
            List<string> userIds = new List<string>();

            for (int i = 0; i < _leaderboards.Count; i++) {
                _leaderboards[i].GetUserIds(userIds);
            }

            if (userIds.Count > 0) {
                // Profiles are cached in _userProfiles before friend scores are recomputed,
                // because UpdateFriendScore resolves names through GetUserName.
                Social.LoadUsers(userIds.ToArray(), (IUserProfile[] userProfiles) => {
                    Debug.Log("Social.LoadUsers returned " + userProfiles.Length + " profiles");
                    _userProfiles = userProfiles;
                    for (int i = 0; i < _leaderboards.Count; i++) {
                        _leaderboards[i].UpdateFriendScore();
                    }
                });
            }
        }
    }

    /// <summary>
    /// Logs an error and returns null when no profiles are loaded or the id is absent; GetUserName
    /// turns that into an empty string.
    /// </summary>
    public IUserProfile GetUserProfile(string userId) {
        if (_userProfiles != null) {
            for (int i = 0; i < _userProfiles.Length; i++) {
                if (_userProfiles[i].id == userId) {
                    return _userProfiles[i];
                }
            }
        }
        Debug.LogError("No user found with id=" + userId);
        return null;
    }

    public string GetUserName(string userId) {
        IUserProfile user = GetUserProfile(userId);
        if (user != null) {
            return user.userName;
        }
        return string.Empty;
    }

    public LeaderboardProxy GetLeaderboard(string leaderboardId) {
        for (int i = 0; i < _leaderboards.Count; i++) {
            if (_leaderboards[i].Id == leaderboardId) {
                return _leaderboards[i];
            }
        }
        return null;
    }

    /// <summary>
    /// The Game Center reset runs asynchronously and only logs its result, while every local proxy
    /// is unearned at once.
    /// </summary>
    public void ResetAllAchievements () {
        Debug.Log ("RESETTING ACHIEVEMENTS");
        GameCenterPlatform.ResetAllAchievements ((bool resetResult) => {
            Debug.Log (resetResult ? "Reset done." : "Reset failed.");
        });

        for (int i = 0; i < _achievements.Count; i++) {
            AchievementProxy achievement = _achievements [i];
            achievement.SetEarned (false);
        }
    }

    /// <summary>
    /// When not signed in, this only starts authentication and returns, so the UI has to be
    /// requested again after sign-in.
    /// </summary>
    public void ShowLeaderboardUI() {
        if (!Social.localUser.authenticated) {
            Authenticate();
            return;
        }

        Debug.Log("Showing leaderboard UI");
        Social.ShowLeaderboardUI();
    }

    /// <summary>
    /// Follows the same sign-in-first rule as ShowLeaderboardUI.
    /// </summary>
    public void ShowAchievementsUI() {
        if (!Social.localUser.authenticated) {
            Authenticate();
            return;
        }

        Debug.Log ("Showing achievements UI");
        Social.ShowAchievementsUI();
    }
}
