/*
 * One tutorial step parsed from a CSV row: localization id, alert type, optional task id, display
 * duration, section blueprint name and a list of setup actions. TutorialManager resets and
 * advances its timer and fills in the blueprint object from the name.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class TutorialMessage {

	[SerializeField] private string _messageId;
	[SerializeField] private TutorialMessageType _type;
	[SerializeField] private float _timer;
	[SerializeField] private float _duration;
	[SerializeField] private string _taskId;
	[SerializeField] private float _taskDifficulty;
	
	public AlertInstance alert;
	
	private SectionBlueprint _sectionBlueprint;
	[SerializeField] private string _sectionBlueprintName;
	[SerializeField] private List<TutorialSetupAction> _setupActions = new List<TutorialSetupAction>();
	
	public TutorialMessage(Dictionary<string, string> row) {
		_messageId = row["Message"];
		// Enum.Parse and float.Parse throw on values that don't parse, and a missing column throws
		// from the dictionary indexer; float.Parse follows the current culture.
		_type = (TutorialMessageType)System.Enum.Parse(typeof(TutorialMessageType), row["Type"]);
		_taskId = row["Task"];
		// Difficulty always starts at zero; no column feeds it.
		_taskDifficulty = 0.0f;
		_duration = float.Parse(row["Duration"]);
		_sectionBlueprintName = row["SectionBlueprint"];
		
		// Names are comma-separated and empty entries are skipped: ShowBoost,FillBoost gives two
		// actions, and an empty cell gives none.
		string[] actions = row["SetupActions"].Split(',');
		for (int i = 0; i < actions.Length; i++) {
			if (!System.String.IsNullOrEmpty(actions[i])) {
				TutorialSetupAction action = (TutorialSetupAction)System.Enum.Parse(typeof(TutorialSetupAction), actions[i]);
				_setupActions.Add(action);
			}
		}
	}

	public string MessageId {
		get { return _messageId; }
	}
	
	public TutorialMessageType Type {
		get { return _type; }
	}
	
	public float Timer {
		get { return _timer; }
	}
	
	public float Duration {
		get { return _duration; }
	}
	
	public string TaskId {
		get { return _taskId; }
	}
	
	public float TaskDifficulty {
		get { return _taskDifficulty; }
	}
	
	public List<TutorialSetupAction> SetupActions {
		get { return _setupActions; }
	}
	
	public SectionBlueprint SectionBlueprint {
		get { return _sectionBlueprint; }
		set { _sectionBlueprint = value; }
	}
	
	public string SectionBlueprintName {
		get { return _sectionBlueprintName; }
	}
	
	public bool IsComplete {
		// A duration of zero or less never completes; with a duration of 2, updates totalling 2.0
		// seconds make the message complete.
		get { return (_duration > 0.0f && _timer >= _duration); }
	}
	
	public void Reset() {
		_timer = 0.0f;
	}
	
	public void Update(float timeDelta) {
		_timer += timeDelta;
	}
	
	public bool ContainsSetupAction(TutorialSetupAction setupAction) {
		return _setupActions.Contains(setupAction);
	}
}
