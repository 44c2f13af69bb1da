#region

using System;
using System.Collections.Generic;
using UnityEngine;

#endregion

[Serializable]
/// <summary>
/// StatsManager handles tracking of stat changing during gameplay
/// Stats allow us to track things that players are doing without
/// having to store references to them (via events) throughout the codebase
/// 
/// Adding a new Stat **REQUIRES** only 4 steps
/// 1. Add a new line to Stats.csv with the Id + Type you want to track
///     Note: The `UserFacing` field refers to what stats are tracked on mission summary 
///     Note2: The `Session` and `Lifetime` fields refer to the scope of the Stat
///         Session = current body mission
///         Lifetime = across all body missions
/// 2. (Optional) If you need to add a new Unit, add it to Units.csv
/// 3. Dispatch to increment your new stat by using
///     StatsManager.UpdateStat("Id", value);
/// 4. Retrieve the value of your stat by using
///     StatsManager.ValueForStat("Id");
/// 
/// Adding a stat generates two underlying stat instance(s)
/// 1. Session Instance  = Id prefixed with "SESSION."
/// 2. Lifetime Instance = Id prefixed with "LIFETIME."
///
/// Note: if your stat is dispatched too frequently you may generate a
///       lot of garbage via copying floats around on the call stack
/// </summary>
public class StatsManager : SingletonBehaviour<StatsManager> {

    // Import source
    public TextAsset csvStats;
    public TextAsset csvUnits;

    // A pool of statInstances for different statIds
    private Pool<StatInstance> _statInstancePool;

    // List of all lifetime and session stats available
    [SerializeField] private List<StatInstance> _lifetimeStatInstances = new List<StatInstance>();
    [SerializeField] private List<StatInstance> _sessionStatInstances = new List<StatInstance>();

    // A lookup of all stats definitions by their id
    private Dictionary<string, Stat> _statLookup = new Dictionary<string, Stat>();

    // A lookup of lists of active stat instances keyed by their id
    private Dictionary<string, List<StatInstance>> _statIdToInstances = new Dictionary<string, List<StatInstance>>();

    // Lookup for individual StatInstances keyed by "Session.Id" or "Lifetime.Id"
    private Dictionary<string, StatInstance> _instanceLookup = new Dictionary<string, StatInstance>();

    // A lookup of stat units keyed by unitId
    private Dictionary<string, StatUnit> _unitLookup = new Dictionary<string, StatUnit>();

    // Signals
    public static Action sigOnSessionStart;
    public static Action sigOnSessionFinish;

    public List<StatInstance> LifetimeStatInstances {
        get { return _lifetimeStatInstances; }
    }

    public List<StatInstance> SessionStatInstances {
        get { return _sessionStatInstances; }
    }

    /// <summary>
    /// Setup our pool and our stats
    /// </summary>
    protected override void Awake() {
        base.Awake();

        // Pooled instances are cleared through StatInstance.Clear before reuse, so an instance
        // taken from the pool carries no stat id, prefix or value from its last owner.
        _statInstancePool = new Pool<StatInstance>(true);
        _statInstancePool.ClearFunc = statInstance => {
            statInstance.Clear();
        };

        // Process stats.csv
        if (csvStats != null) {
            List<Dictionary<string, string>> csvRows = new List<Dictionary<string, string>>();
            CSVTools.ParseCSV(csvStats.text, csvRows);

            // Add stats to lookup
            for (int ix = 0; ix < csvRows.Count; ix++) {
                Dictionary<string, string> row = csvRows[ix];

                // Parse the row values
                string id = row["Id"];
                string unitId = row["UnitId"];
                // Enum.Parse throws on a Type that is not a Stat.Type name, which aborts Awake and
                // leaves the later rows and units.csv unloaded.
                Stat.Type type = (Stat.Type)Enum.Parse(typeof(Stat.Type), row["Type"]);
                // Only the exact text "Yes" counts; "yes" or "Y" read as false.
                bool userFacing = row["UserFacing"] == "Yes";

                // Parse scope flags
                Stat.Scope scope = Stat.Scope.None;
                if (row["Session"] == "Yes") {
                    scope |= Stat.Scope.Session;
                }
                if (row["Lifetime"] == "Yes") {
                    scope |= Stat.Scope.Lifetime;
                }

                // A stat with neither Session nor Lifetime set is still registered for lookup and
                // formatting but gets no instance, so updates to it are dropped.
                AddStat(id, unitId, type, scope, userFacing);
            }
        }

        // Process units.csv
        if (csvUnits != null) {
            // Units load after stats, so AddStat must not look up units; units are resolved lazily
            // when a value is formatted.
            List<Dictionary<string, string>> csvRows = new List<Dictionary<string, string>>();
            CSVTools.ParseCSV(csvUnits.text, csvRows);

            // Add stats to lookup
            for (int ix = 0; ix < csvRows.Count; ix++) {
                Dictionary<string, string> row = csvRows[ix];

                StatUnit statUnit = new StatUnit(row);
                // A duplicate unit Id silently replaces the earlier row.
                _unitLookup[statUnit.Id] = statUnit;
            }
        }
    }

    /// <summary>
    /// Retrieve a StatUnit instance that defines how stats using that unit
    /// are interpreted and formatted.
    /// </summary>
    /// <param name="unitId">Id of the unit you want to retrieve</param>
    /// <returns>StatUnit definition</returns>
    public StatUnit GetUnit(string unitId) {
        // Returns null for an unknown id, so callers that call Format on the result will throw
        // after the error is logged.
        if (!_unitLookup.ContainsKey(unitId)) {
            Debug.LogError("No unitId found with id=" + unitId);
            return null;
        }

        return _unitLookup[unitId];
    }

    /// <summary>
    /// Reset the lifetime stats
    /// </summary>
    public void ResetLifetimeStats() {
        for (int ix = 0; ix < _lifetimeStatInstances.Count; ix++) {
            StatInstance lifetimeStatInstance = _lifetimeStatInstances[ix];
            lifetimeStatInstance.Reset();
        }
    }

    /// <summary>
    /// Add a new stat by name
    /// </summary>
    /// <param name="id">Name of the stat to add</param>
    /// <param name="unitId">Name of the unit the stat uses</param>
    private void AddStat(string id, string unitId, Stat.Type type, Stat.Scope scope, bool userFacing) {
        // Add our stat to the list
        Stat stat = new Stat(id, unitId, type);
        // A duplicate stat Id replaces the definition, while its second pair of instances hits the
        // duplicate check in AddToStatInstanceLookup and is left out of the lookup.
        _statLookup[id] = stat;

        // Create the session version of this stat
        if ((scope & Stat.Scope.Session) != 0) {
            StatInstance statInstance = CreateStatInstance(id);
            statInstance.Prefix = "SESSION.";
            _sessionStatInstances.Add(statInstance);

            AddToStatInstanceLookup(statInstance);
        }

        // Create the lifetime version of this stat
        if ((scope & Stat.Scope.Lifetime) != 0) {
            StatInstance statInstance = CreateStatInstance(id);
            statInstance.Prefix = "LIFETIME.";
            // Only lifetime instances are persisted; session instances are reset in OnSessionStart
            // instead.
            statInstance.Serialize = true;
            statInstance.IsUserFacing = userFacing;
            _lifetimeStatInstances.Add(statInstance);

            AddToStatInstanceLookup(statInstance);
            // Load runs after the lookup registration so the instance already has its prefix and
            // id when it reads saved data.
            statInstance.Load();
        }
    }

    /// <summary>
    /// Save a StatInstance to our lookup by StatInstance.ID
    /// Note: StatInstance ID = PREFIX + ID
    /// </summary>
    /// <param name="statInstance"></param>
    private void AddToStatInstanceLookup(StatInstance statInstance) {
        string id = statInstance.Id;
        // The first instance registered under an id wins; later ones are still updated through
        // _statIdToInstances but cannot be fetched by id.
        if (!_instanceLookup.ContainsKey(id)) {
            _instanceLookup[id] = statInstance;
        }
        else {
            Debug.LogError("StatInstance with id " + id + " already exists in lookup");
        }
    }

    /// <summary>
    /// Create a new stat instance
    /// </summary>
    /// <param name="statId"></param>
    /// <returns></returns>
    public StatInstance CreateStatInstance(string statId) {
        // Create a stat instance
        StatInstance statInstance = _statInstancePool.Take();
        statInstance.SetStat(statId);

        // Add the stat instance to the lookup for the stat
        if (!_statIdToInstances.ContainsKey(statId)) {
            _statIdToInstances[statId] = new List<StatInstance>();
        }
        _statIdToInstances[statId].Add(statInstance);

        // Return the newly created and  initialized stat instance
        return statInstance;
    }

    /// <summary>
    /// Destroy a stat instance
    /// </summary>
    /// <param name="statInstance"></param>
    public void DestroyStatInstance(StatInstance statInstance) {
        // Remove from lookup
        string statId = statInstance.StatId;
        // Assumes the instance came from CreateStatInstance; an unknown StatId throws
        // KeyNotFoundException here.
        _statIdToInstances[statId].Remove(statInstance);

        // Return to pool
        _statInstancePool.Return(statInstance);
    }

    /// <summary>
    /// Update statInstances that exist for a given stat
    /// </summary>
    /// <param name="id">Id of stat to update</param>
    /// <param name="value">Value of stat</param>
    public static bool UpdateStat(string id, float value) {
        bool modified = false;

        if (StatsManager.Instance != null) {
            modified = StatsManager.Instance.UpdateStatInternal(id, value);
        }

        return modified;
    }

    private bool UpdateStatInternal(string id, float value) {
        bool modified = false;

        // Update all active stat instances
        if (_statIdToInstances.ContainsKey(id)) {
            List<StatInstance> statInstances = _statIdToInstances[id];
            for (int ix = 0; ix < statInstances.Count; ix++) {
                // Uses |= rather than || so every instance is updated even after one reports a
                // change.
                modified |= statInstances[ix].Update(value);
            }
        }

        return modified;
    }

    /// <summary>
    /// Retrieve the underlying Stat that defines how stat values
    /// are to be interpeted.
    /// </summary>
    /// <param name="id"></param>
    /// <returns>Stat instance</returns>
    public Stat GetStatById(string id) {
        Stat stat = null;
        if (_statLookup.ContainsKey(id)) {
            stat = _statLookup[id];
        }
        else {
            Debug.LogError("No Stat with id=" + id);
        }

        return stat;
    }

    /// <summary>
    /// Retrieve a stat instance by its id
    /// </summary>
    /// <param name="id">Id of the stat instance to retrieve</param>
    /// <returns>A stat instance</returns>
    public StatInstance GetStatInstanceById(string id) {
        StatInstance statInstance = null;
        if (_instanceLookup.ContainsKey(id)) {
            statInstance = _instanceLookup[id];
        }
        else {
            Debug.LogError("No StatInstance with id=" + id);
        }

        return statInstance;
    }

    /// <summary>
    /// Return stat value formatted + localized by underlying stat instance
    /// </summary>
    /// <param name="statId">Name of the stat instance</param>
    /// <returns>Stat instance value formatted by Unit</returns>
    public string FormatStatValue(string statId, float value) {
        Stat stat = GetStatById(statId);
        StatUnit unit = GetUnit(stat.UnitId);
        string result = unit.Format(value);
        return result;
    }

    public string FormatUnitValue(string unitId, float value) {
        StatUnit unit = GetUnit(unitId);
        string result = unit.Format(value);
        return result;
    }

    /// <summary>
    /// Call when starting a new session
    /// </summary>
    public static void OnSessionStart() {
        // Reset all session stat instances
        if (StatsManager.Instance != null) {
            // Session instances are reset before sigOnSessionStart fires, so listeners read zeroed
            // session values.
            for (int ix = 0; ix < StatsManager.Instance._sessionStatInstances.Count; ix++) {
                StatInstance sessionInstance = StatsManager.Instance._sessionStatInstances[ix];
                sessionInstance.Reset();
            }
        }

        // Notify of session start
        if (sigOnSessionStart != null) {
            sigOnSessionStart();
        }
    }

    /// <summary>
    /// Call when completing a session
    /// </summary>
    public static void OnSessionFinish() {
        // Notify of session finish
        if (sigOnSessionFinish != null) {
            sigOnSessionFinish();
        }
    }
    /// <summary>
    /// Returns 0 when the manager is missing or the instance id is unknown; the id must include the
    /// "SESSION." or "LIFETIME." prefix.
    /// </summary>
    public static float ValueForStat(string id) {
        float result = 0f;

        if (StatsManager.Instance != null) {
            StatInstance statInstance = StatsManager.Instance.GetStatInstanceById(id);
            if (statInstance != null) {
                result = statInstance.Value;
            }
        }

        return result;
    }
}
