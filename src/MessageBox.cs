/*
 * Adds action buttons and currency labels on top of the AlertPrefab on the same object. Awake
 * subscribes to the alert's show and hide completion. HideWithAction reports the chosen action
 * through sigAction and then starts the alert's hide. When the hide completes, every sigAction
 * listener is dropped, so a box that is used again does not call earlier callbacks.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;

[RequireComponent(typeof(AlertPrefab))]
public class MessageBox : MonoBehaviour {

    [SerializeField]
    List<TypogenicText> _actionLabels = new List<TypogenicText>();

    [SerializeField]
    List<GameObject> _actionObjects = new List<GameObject>();

    [SerializeField]
    TypogenicText _cashLabel;

    [SerializeField]
    TypogenicText _raceTokensLabel;

    AlertPrefab _alertPrefab;

    /// <summary>
    /// Listeners receive the string passed to HideWithAction; all of them are cleared once the hide
    /// completes.
    /// </summary>
    public Action<string> sigAction;

    void Awake() {
        this.InitProperties();
        _alertPrefab.sigShowCompleted += OnShowCompleted;
        _alertPrefab.sigHideCompleted += OnHideCompleted;
    }

    void InitProperties() {
        if(_alertPrefab == null) {
            _alertPrefab = GetComponent<AlertPrefab>();
        }
    }

    public void Clear() {
        this.sigAction = null;
    }

    public void OnShowCompleted() {

    }

    public void OnHideCompleted() {
        // Runs on hide completion, after sigAction has already fired in HideWithAction.
        this.Clear();
    }

    public void HideWithAction(string action) {
        if(sigAction != null) {
            // The callback runs before the hide starts, so it sees the box still active.
            this.sigAction(action);
        }
        // Fetches the alert here as well, so this also works if called before Awake.
        this.InitProperties();
        _alertPrefab.Hide();
    }

    /// <summary>
    /// With 2 texts and 3 objects, objects 0 and 1 are shown with their labels and object 2 is
    /// hidden. Texts beyond the number of slots are ignored.
    /// </summary>
    public void SetActionsText(List<string> actionsText) {
        for(int i = 0; i < actionsText.Count; ++i) {
            if(i < _actionLabels.Count && _actionLabels[i] != null) {
                _actionLabels[i].Text = actionsText[i];
            }
            if(i < _actionObjects.Count && _actionObjects[i] != null) {
                _actionObjects[i].gameObject.SetActive(true);
            }
        }

        for(int i = actionsText.Count; i < _actionObjects.Count; ++i) {
            if(_actionObjects[i] != null) {
                _actionObjects[i].gameObject.SetActive(false);
            }
        }

        // Both currency labels are hidden on every call, so SetCash or SetRaceTokens must come
        // after this to show them.
        if(_cashLabel != null) {
            _cashLabel.gameObject.SetActive(false);
        }
        if(_raceTokensLabel != null) {
            _raceTokensLabel.gameObject.SetActive(false);
        }
    }

    public void SetCash(int amount) {
        if(_cashLabel != null) {
            // The amount is formatted through StatsManager using the unit key, and the label is
            // shown only if it is assigned.
            _cashLabel.Text = StatsManager.Instance.FormatUnitValue("UNIT_CASH", amount);
            _cashLabel.gameObject.SetActive(true);
        }
    }

    public void SetRaceTokens(int amount) {
        if(_raceTokensLabel != null) {
            _raceTokensLabel.Text = StatsManager.Instance.FormatUnitValue("UNIT_RACE_TOKENS", amount);
            _raceTokensLabel.gameObject.SetActive(true);
        }
    }
}
