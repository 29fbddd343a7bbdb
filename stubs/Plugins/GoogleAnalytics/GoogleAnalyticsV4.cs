// Google Analytics plug-in stand-in: the tracker keeps nothing and sends nothing; hit builders hold what is set.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The analytics tracker; sessions and events are dropped.
/// </summary>
public class GoogleAnalyticsV4 : MonoBehaviour
{
    static GoogleAnalyticsV4 instance;

    public string bundleVersion;

    /// <summary>The tracker set up in the scene, or null.</summary>
    public static GoogleAnalyticsV4 getInstance() { return instance; }

    protected void Awake() { instance = this; }

    public void StartSession() { }

    public void StopSession() { }

    public void LogEvent(EventHitBuilder builder) { }
}

/// <summary>
/// Builds an event hit: category, action, label, value and custom dimensions and metrics.
/// </summary>
public class EventHitBuilder
{
    readonly Dictionary<int, string> customDimensions = new Dictionary<int, string>();
    readonly Dictionary<int, string> customMetrics = new Dictionary<int, string>();
    string eventCategory = "";
    string eventAction = "";
    string eventLabel = "";
    long eventValue;

    public EventHitBuilder SetEventCategory(string category)
    {
        eventCategory = category;
        return this;
    }

    public EventHitBuilder SetEventAction(string action)
    {
        eventAction = action;
        return this;
    }

    public EventHitBuilder SetEventLabel(string label)
    {
        eventLabel = label;
        return this;
    }

    public EventHitBuilder SetEventValue(long value)
    {
        eventValue = value;
        return this;
    }

    public EventHitBuilder SetCustomDimension(int index, string value)
    {
        customDimensions[index] = value;
        return this;
    }

    public EventHitBuilder SetCustomMetric(int index, string value)
    {
        customMetrics[index] = value;
        return this;
    }

    /// <summary>The custom metrics by index; changes to it change the hit.</summary>
    public Dictionary<int, string> GetCustomMetrics() { return customMetrics; }
}
