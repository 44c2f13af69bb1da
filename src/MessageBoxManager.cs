/*
 * A singleton that creates message boxes through the AlertManager on the same object. Awake fills
 * the static action lists once. ShowMessageBox asks the AlertManager for an instance of the
 * message box prefab with the message, title and icon, then fills in the action texts and adds the
 * caller's callback.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[RequireComponent(typeof(AlertManager))]
public class MessageBoxManager : SingletonBehaviour<MessageBoxManager> {

    [SerializeField]
    MessageBox _messageBoxPrefab;

    AlertManager _alertManager;

    /// <summary>
    /// Static lists of action label keys shared by every box that uses them. Changing one changes
    /// it for all of them, and list order sets which button slot each action fills.
    /// </summary>
    public static List<string> YesNoActions;
    public static List<string> OkayCancelActions;
    public static List<string> OkAction;
    public static List<string> SweetAction;

    protected override void Awake() {
        base.Awake();
        this.InitProperties();

        // The null checks keep a second manager's Awake from adding duplicate entries to lists
        // that already exist.
        if(MessageBoxManager.YesNoActions == null) {
            MessageBoxManager.YesNoActions = new List<string>();
            MessageBoxManager.YesNoActions.Add("YES_LABEL");
            MessageBoxManager.YesNoActions.Add("NO_LABEL");
        }
        if(MessageBoxManager.OkayCancelActions == null) {
            MessageBoxManager.OkayCancelActions = new List<string>();
            MessageBoxManager.OkayCancelActions.Add("OK_LABEL");
            MessageBoxManager.OkayCancelActions.Add("CANCEL_LABEL");
        }
        if(MessageBoxManager.OkAction == null) {
            MessageBoxManager.OkAction = new List<string>();
            MessageBoxManager.OkAction.Add("OK_LABEL");
        }
        if(MessageBoxManager.SweetAction == null) {
            MessageBoxManager.SweetAction = new List<string>();
            MessageBoxManager.SweetAction.Add("SWEET_LABEL");
        }
    }

    void InitProperties() {
        if(_alertManager == null) {
            _alertManager = GetComponent<AlertManager>();
        }
    }

    public MessageBox ShowMessageBox(string title, string message, Sprite icon, List<string> actions, Action<string> actionCallback) {
        // Fetches the AlertManager here as well, so this works even before Awake.
        this.InitProperties();
        AlertInstance alertInstance = _alertManager.CreateAlertInstance(_messageBoxPrefab.gameObject, message, title, icon);
        MessageBox messageBox = alertInstance.PrefabInstance.GetComponent<MessageBox>();
        messageBox.SetActionsText(actions);
        // A null callback leaves sigAction as it is; a box cleared on hide starts with no
        // listeners.
        if(actionCallback != null) {
            messageBox.sigAction += actionCallback;
        }

        return messageBox;
    }
}
