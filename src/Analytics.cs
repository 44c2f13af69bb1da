/*
 * Sends game events to a GoogleAnalyticsV4 component found in the scene through one reused hit
 * builder. Start finds the component, logs a set of device facts, and subscribes to the
 * StatsManager session signals. Session start and finish start and stop the analytics session, and
 * every session stat is logged when the session finishes. The static LogEvent overloads go through
 * the singleton instance and drop events when no component was found.
 */
using System.Collections.Generic;
using UnityEngine;

public class Analytics : SingletonBehaviour<Analytics> {

    public GoogleAnalyticsV4 GoogleAnalytics {
        get { return _googleAnalytics; }
    }

    GoogleAnalyticsV4 _googleAnalytics;
    /// <summary>
    /// One builder is shared by all events. Each LogEvent sets all four fields before sending, so
    /// nothing from an earlier event carries over.
    /// </summary>
    EventHitBuilder _builder = null;

    void Start() {
        _googleAnalytics = GameObject.FindObjectOfType<GoogleAnalyticsV4>();

        _builder = new EventHitBuilder();

        // GoogleAnalytics may be null if no component was found; events are then dropped.
        if(_googleAnalytics != null) {
            _googleAnalytics.bundleVersion = Application.version;
        }

        // String facts become the label with the default value 1. Numeric facts use the overload
        // without a label, so ProcessorCount 8 is sent as category System, action ProcessorCount,
        // value 8.
        LogEvent("System", "DeviceType", SystemInfo.deviceType.ToString());
        LogEvent("System", "DeviceModel", SystemInfo.deviceModel);
        LogEvent("System", "GraphicsDeviceType", SystemInfo.graphicsDeviceType.ToString());
        LogEvent("System", "GraphicsMemorySize", SystemInfo.graphicsMemorySize);
        LogEvent("System", "ProcessorCount", SystemInfo.processorCount);
        LogEvent("System", "ProcessorFrequency", SystemInfo.processorFrequency);
        LogEvent("System", "SystemMemorySize", SystemInfo.systemMemorySize);

        // Session tracking follows StatsManager's signals, so sessions only start and stop when it
        // raises them.
        StatsManager.sigOnSessionStart += this.OnSessionStart;
        StatsManager.sigOnSessionFinish += this.OnSessionFinish;
    }

    /// <summary>
    /// The overload with a label; value defaults to 1, so a plain call counts one occurrence.
    /// </summary>
    public static void LogEvent(string category, string action, string label, long value = 1) {
        if(Analytics.Instance == null) {
            Debug.LogError("Analytics.LogEvent called without valid Analytics.Instance!");
            return;
        }
        Analytics.Instance._builder.SetEventCategory(category);
        Analytics.Instance._builder.SetEventAction(action);
        Analytics.Instance._builder.SetEventLabel(label);
        Analytics.Instance._builder.SetEventValue(value);
        if(Analytics.Instance.GoogleAnalytics != null) {
            Analytics.Instance.GoogleAnalytics.LogEvent(Analytics.Instance._builder);
        }
    }

    public static void LogEvent(string category, string action, long value = 1) {
        if(Analytics.Instance == null) {
            Debug.LogError("Analytics.LogEvent called without valid Analytics.Instance!");
            return;
        }
        Analytics.Instance._builder.SetEventCategory(category);
        Analytics.Instance._builder.SetEventAction(action);
        // The label is set explicitly here because the shared builder may still hold the label
        // from the previous event.
        Analytics.Instance._builder.SetEventLabel(string.Empty);
        Analytics.Instance._builder.SetEventValue(value);
        if(Analytics.Instance.GoogleAnalytics != null) {
            Analytics.Instance.GoogleAnalytics.LogEvent(Analytics.Instance._builder);
        }
    }

    private void OnSessionStart() {
        if(GoogleAnalytics != null) {
            GoogleAnalytics.StartSession();
        }
    }

    private void OnSessionFinish() {
        if(GoogleAnalytics != null) {
            // The session is stopped before the stat events below, so those events are sent after
            // StopSession.
            GoogleAnalytics.StopSession();
        }

        List<StatInstance> statInstances = StatsManager.Instance.SessionStatInstances;
        for(int i = 0; i < statInstances.Count; ++i) {
            var stat = statInstances[i];
            // The value is truncated by the int cast before widening to long, so 12.9 is logged as
            // 12.
            LogEvent("SESSION_STAT", stat.Id, (int)stat.Value);
        }
    }
}
