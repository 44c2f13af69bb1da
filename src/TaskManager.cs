#region

using System;
using System.Collections.Generic;
using UnityEngine;

#endregion

/// <summary>
/// Defines a task and parameters for a task. The task and its parameters are deserialized
/// directly from Tasks.csv. This class also takes care of initializing itself and its
/// parameters from that csv import.
/// </summary>
[Serializable]
public class Task {
    [SerializeField] string _id;
    [SerializeField] List<Parameter> _parameters = new List<Parameter>();

    // Properties
    public string Id { get { return _id; } }
    public List<Parameter> Parameters { get { return _parameters; } }

    // API
    /// <summary>
    /// Initialize a task from a dictionary of values
    /// </summary>
    /// <param name="dict">Dictionary of values</param>
    /// <returns>True if succesfully initialized, false if failed</returns>
    public bool InitFromDictionary(Dictionary<string, string> dict) {
        // Only succeed if we have all stats
        bool success = true;

        _id = dict["Id"];

        // Parameters are read as Param1, Param2, ... and stop at the first missing or empty
        // ParamNStat column, so a gap hides every later parameter.
        for (int ix = 0; dict.ContainsKey("Param" + (ix+1) + "Stat") && dict["Param" + (ix+1) + "Stat"].Length > 0; ix++) {
            string statId = dict["Param" + (ix+1) + "Stat"];
            // Needs StatsManager.Instance with stats loaded; called before its Awake, every task
            // fails here.
            Stat stat = StatsManager.Instance.GetStatById(statId);
            if (stat == null) {
                Debug.LogError("Task " + _id + " is referencing missing stat " + statId);
                success = false;
                // Parameters parsed before the missing stat stay in the list, but Init then leaves
                // the task out of the lookup.
                break;
            }

            // float.Parse uses the current culture, so a decimal point can fail or misread where a
            // comma is the separator.
            float min = float.Parse(dict["Param" + (ix+1) + "Min"]);
            float max = float.Parse(dict["Param" + (ix+1) + "Max"]);
            Parameter.CriteriaType criteria = (Parameter.CriteriaType)Enum.Parse(typeof(Parameter.CriteriaType), dict["Param" + (ix + 1) + "Criteria"]);

            Parameter parameter = new Parameter(statId, min, max, criteria);
            _parameters.Add(parameter);
        }

        return success;
    }

    /// <summary>
    /// Defines a parameter for a task.
    /// Each parameter defines a minimum, maximum and CriteriaType.
    /// 
    /// The parameter defines the link to the underlying Stat but does not
    /// enforce anything on its own. The evaluation of parameters is handled
    /// by a TaskInstance where the evaluation is specialized for scenario.
    /// </summary>
    [Serializable]
    public class Parameter {
        [SerializeField] string _statId;
        [SerializeField] float _min;
        [SerializeField] float _max;
        [SerializeField] CriteriaType _criteria;

        // Constructor
        public Parameter(string statId, float min, float max, CriteriaType criteria) {
            _statId = statId;
            _min = min;
            _max = max;
            _criteria = criteria;
        }

        // Properties
        public string StatId { get { return _statId; } }
        public float Min { get { return _min; } }
        public float Max { get { return _max; } }
        public CriteriaType Criteria { get { return _criteria; } }

        public enum CriteriaType {
            LessThan,
            LessThanOrEquals,
            Equals,
            GreaterThan,
            GreaterThanOrEquals
        }
    }
}

/// <summary>
/// Defines a TaskInstance for a task and specific difficulty of the task.
///
/// A TaskInstance instantiates StatInstances that track the progress
/// of its Task's parameters.
/// </summary>
[Serializable]
public class TaskInstance {
    
    // The task this instance refers to
    [SerializeField] Task _task;
    [SerializeField] float _difficulty;
    [SerializeField] bool _isTaskComplete;

    // Signals

    public Action<TaskInstance> sigOnTaskUpdated;
    public Action<TaskInstance> sigOnTaskComplete;

    [SerializeField] List<StatInstance> _statInstances = new List<StatInstance>();
    [SerializeField] List<float> _targetValues = new List<float>();

    // Properties

    public Task Task { get { return _task; } }
    public float Difficulty { get { return _difficulty; } set { SetDifficulty(value); } }
    public string LocalizedText { get { return GetLocalizedText(); } }

    public bool IsTaskComplete { get { return _isTaskComplete; } }

    // API

    /// <summary>
    /// Clear out a task instance
    /// </summary>
    public void Clear() {
        // Return stat instances to their pool
        for (int ix = _statInstances.Count - 1; ix >= 0; ix--) {
            StatInstance statInstance = _statInstances[ix];
            // Unsubscribing before destroy stops a pooled stat instance from calling back into
            // this task once it is reused.
            statInstance.sigOnChanged -= OnStatChanged;
            StatsManager.Instance.DestroyStatInstance(statInstance);
        }
        _statInstances.Clear();

        // Reset local values
        _task = null;
        // Dropping the listeners here keeps alert-hiding closures from firing for a later task
        // that reuses this pooled instance.
        sigOnTaskUpdated = null;
        sigOnTaskComplete = null;
        _isTaskComplete = false;
    }

    /// <summary>
    /// Reset a task instance but do not clear it out
    /// </summary>
    public void Reset() {
        for (int ix = _statInstances.Count - 1; ix >= 0; ix--) {
            StatInstance statInstance = _statInstances[ix];
            statInstance.Reset();
        }

        _isTaskComplete = false;
    }

    /// <summary>
    /// Set a new for a task instance
    /// </summary>
    /// <param name="task"></param>
    /// <param name="difficulty"></param>
    public void SetTask(Task task, float difficulty) {
        // Reset only zeroes existing stat instances; SetTask adds new ones without removing old
        // ones, so it relies on the pool having run Clear first.
        Reset();

        _task = task;
        _difficulty = difficulty;

        // Target values are computed before the stat instances exist; both lists share parameter
        // indices.
        UpdateTargetValues();

        // Create new stats and store references
        if (_task != null) {
            for (int ix = 0; ix < _task.Parameters.Count; ix++) {
                string statId = _task.Parameters[ix].StatId;
                StatInstance statInstance = StatsManager.Instance.CreateStatInstance(statId);
                statInstance.sigOnChanged += OnStatChanged;
                _statInstances.Add(statInstance);
            }

            // Check if we have completed our task based on values so far
            CheckTaskCompletion();
        }
    }

    /// <summary>
    /// Recompute target values based on difficulty and of task
    /// </summary>
    private void UpdateTargetValues() {
        _targetValues.Clear();

        if (_task != null) {
            for (int ix = 0; ix < _task.Parameters.Count; ix++) {
                // Calculate target value
                Task.Parameter parameter = _task.Parameters[ix];
                // Difficulty 0 gives Min and 1 gives Max; with Min 10, Max 30 and difficulty 0.25
                // the target is 15. Mathf.Lerp clamps difficulty to 0..1.
                float targetValue = Mathf.Lerp(parameter.Min, parameter.Max, _difficulty);

                // Convert value to int if we need to
                Stat stat = StatsManager.Instance.GetStatById(parameter.StatId);
                StatUnit unit = StatsManager.Instance.GetUnit(stat.UnitId);
                if (unit.UnitType == StatUnit.Type.Integer) {
                    // Integer units truncate toward zero, so 15.9 becomes 15.
                    targetValue = (int)targetValue;
                }

                _targetValues.Add(targetValue);
            }
        }
    }

    /// <summary>
    /// Set the Task Instance's difficulty
    /// Note: This will cause the task to be reevaluated but will not cause
    /// the task to reset progress.
    /// </summary>
    /// <param name="difficulty">Value between 0.0 - 1.0</param>
    public void SetDifficulty(float difficulty) {
        // Changing difficulty keeps stat progress and rechecks completion against the new targets.
        if (_difficulty != difficulty) {
            _difficulty = difficulty;
            UpdateTargetValues();
            CheckTaskCompletion();
        }
    }

    private string GetLocalizedText() {
        if (_task == null) {
            return "NULL";
        }

        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        sb.Append(LocalizationManager.Localize(_task.Id));

        for (int ix = 0; ix < _statInstances.Count; ix++) {
            StatInstance statInstance = _statInstances[ix];
            float targetValue = GetTargetValue(ix);
            // Clamping to 0..target keeps Value from passing the goal and Remaining from going
            // negative in the text.
            float clampedValue = Mathf.Clamp(statInstance.Value, 0f, targetValue);

            // Format all values
            string targetStr = StatsManager.Instance.FormatUnitValue(statInstance.Stat.UnitId, targetValue);
            string valueStr = StatsManager.Instance.FormatStatValue(statInstance.StatId, clampedValue);

            float remainingValue = targetValue - clampedValue;
            string remainingStr = StatsManager.Instance.FormatUnitValue(statInstance.Stat.UnitId, remainingValue);

            // Replace tokens
            sb.Replace("{" + (ix + 1) + ".Target}", targetStr);
            sb.Replace("{" + (ix + 1) + ".Value}", valueStr);
            sb.Replace("{" + (ix + 1) + ".Remaining}", remainingStr);
        }

        return sb.ToString();
    }

    private void OnStatChanged(StatInstance statInstance, float value) {
        // Once complete, further stat changes neither recheck nor notify.
        if (!_isTaskComplete) {
            CheckTaskCompletion();

            // Notify of change
            if (sigOnTaskUpdated != null) {
                sigOnTaskUpdated(this);
            }
        }
    }

    public float GetTargetValue(int paramIx) {
        // Lookup pre-calculated target value
        float targetValue = 0f;
        // An index past the computed targets yields 0 rather than throwing.
        if (paramIx < _targetValues.Count) {
            targetValue = _targetValues[paramIx];
        }

        return targetValue;
    }

    private void CheckTaskCompletion() {
        bool allPredicatesMet = true;

        // Stops at the first unmet predicate; parameters are matched to stat instances by index.
        for (int ix = 0; allPredicatesMet && ix < _statInstances.Count; ix++) {
            StatInstance statInstance = _statInstances[ix];
            Task.Parameter param = _task.Parameters[ix];

            // Evaluate predicate
            float value = statInstance.Value;
            float targetValue = GetTargetValue(ix);

            bool predicateMet = true;
            switch (param.Criteria) {
                case Task.Parameter.CriteriaType.Equals:
                    // Exact float equality; with an Integer unit the target is whole, but a
                    // fractional stat value never matches it.
                    predicateMet = value == targetValue;
                    break;
                case Task.Parameter.CriteriaType.LessThan:
                    predicateMet = value < targetValue;
                    break;
                case Task.Parameter.CriteriaType.LessThanOrEquals:
                    predicateMet = value <= targetValue;
                    break;
                case Task.Parameter.CriteriaType.GreaterThan:
                    predicateMet = value > targetValue;
                    break;
                case Task.Parameter.CriteriaType.GreaterThanOrEquals:
                    predicateMet = value >= targetValue;
                    break;
            }

            allPredicatesMet &= predicateMet;
        }

        // Task is complete once all predicates are met
        if (!_isTaskComplete && allPredicatesMet) {
            // Completion is one-way until Reset or Clear.
            _isTaskComplete = true;
            if (sigOnTaskComplete != null) {
                sigOnTaskComplete(this);
            }
        }
    }
}

/// <summary>
/// Track tasks and task instances. Manage the evaluation of tasks and task instances
/// as they are dispatched by the system.
/// </summary>
[Serializable]
public class TaskManager : Singleton<TaskManager> {

    // CSV import 
    public TextAsset csvTasks;
    // Alert Manager for awareness of alert popups
    public AlertManager alertManager;
    // Alert prefab to use to show task info
    public GameObject defaultAlertPrefab;

    // Pool for task instances
    Pool<TaskInstance> _tasksInstancesPool;

    // Task lookup
    private Dictionary<string, Task> _taskLookup = new Dictionary<string, Task>();

    // API
    /// <summary>
    /// Initialization of TaskManager
    /// </summary>
    /// <returns>True if succeed false otherwise</returns>
    public bool Init() {
        bool success = false;

        _tasksInstancesPool = new Pool<TaskInstance>(true);
        _tasksInstancesPool.ClearFunc = taskInstance => {
            taskInstance.Clear();
        };

        if (csvTasks != null) {
            success = true;

            List<Dictionary<string, string>> csvRows = new List<Dictionary<string, string>>();
            CSVTools.ParseCSV(csvTasks.text, csvRows);

            // Add tasks to lookup
            foreach (Dictionary<string, string> dict in csvRows) {
                Task task = new Task();
                if (task.InitFromDictionary(dict)) {
                    // A duplicate task Id replaces the earlier task.
                    _taskLookup[task.Id] = task;
                }
                else {
                    success = false;
                }
            }
        }

        return success;
    }

    /// <summary>
    /// Create a new task instance.
    /// </summary>
    /// <param name="taskId">Id of the task the task instance refers to</param>
    /// <param name="difficulty">Difficulty (of task) the task instance is used to</param>
    /// <param name="showAlert">Show an alert for the task</param>
    /// <returns></returns>
    public TaskInstance CreateTaskInstance(string taskId, float difficulty, bool showAlert) {
        // Find the task by name
        if (!_taskLookup.ContainsKey(taskId)) {
            Debug.LogError("No task found for id=" + taskId);
            return null;
        }
        Task task = _taskLookup[taskId];

        // The pool clears instances on return, so each taken instance starts without a task,
        // listeners or stat instances.
        TaskInstance taskInstance = _tasksInstancesPool.Take();
        taskInstance.SetTask(task, difficulty);

        // Show alert?
        if (showAlert) {
            GameObject prefab = defaultAlertPrefab;
            // A task completed inside SetTask above has already fired the completion that hides the
            // alert, so it gets none.
            if (alertManager != null && prefab != null && !taskInstance.IsTaskComplete) {
                AlertInstance alertInstance = alertManager.CreateAlertInstance(prefab, taskInstance.LocalizedText, string.Empty, null, 0f);
                // The alert is hidden on completion.
                taskInstance.sigOnTaskComplete += (TaskInstance item) => {
                    alertInstance.Hide();
                };
            }
        }

        return taskInstance;
    }

    /// <summary>
    /// Destroy a task instance
    /// </summary>
    /// <param name="taskInstance">Task instance to destroy</param>
    public void DestroyTaskInstance(TaskInstance taskInstance) {
        // Clearing in the pool returns its stat instances to StatsManager, so the instance must
        // not be used after this.
        _tasksInstancesPool.Return(taskInstance);
    }
}
