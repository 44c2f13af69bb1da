/*
 * Shows a pop-up alert whenever an achievement is earned. Start caches the sibling AlertManager
 * and subscribes to the static earned signal. Each signal localizes the achievement's title and
 * description and passes them, with its icon, to the alert manager for a fixed display time.
 */
using UnityEngine;

[RequireComponent(typeof(AlertManager))]
public class AchievementDisplayManager : MonoBehaviour {
    private AlertManager _alertManager;
    [SerializeField] private AlertPrefab _achievementDisplayPrefab;
    [SerializeField] float _displayDuration = 2f;

    public AchievementDisplayManager() {
    }

    private void Start() {
        InitProperties();
        // Listen
        SocialManager.sigAchievementEarned += OnAchievementEarned;
    }

    private void InitProperties() {
        if (_alertManager == null) {
            _alertManager = GetComponent<AlertManager>();
        }
    }

    void OnAchievementEarned(AchievementProxy achievement) {
        // If either the alert manager or the prefab is missing, the event is dropped without any
        // message.
        if (_alertManager == null || _achievementDisplayPrefab == null) {
            return;
        }
        string title = LocalizationManager.Localize(achievement.Title);
        string goal = LocalizationManager.Localize(achievement.DescPost);
        _alertManager.CreateAlertInstance(_achievementDisplayPrefab.gameObject, goal, title, achievement.Icon, _displayDuration);
    }
}
