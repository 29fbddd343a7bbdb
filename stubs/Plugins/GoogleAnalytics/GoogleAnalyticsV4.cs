// Google Analytics plug-in stand-in: the tracker keeps nothing and sends nothing; hit builders hold their custom metrics.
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
/// Builds an event hit; only the custom metrics are kept, as the tracker sends nothing.
/// </summary>
public class EventHitBuilder
{
    readonly Dictionary<int, string> customMetrics = new Dictionary<int, string>();

    public EventHitBuilder SetEventCategory(string category) { return this; }

    public EventHitBuilder SetEventAction(string action) { return this; }

    public EventHitBuilder SetEventLabel(string label) { return this; }

    public EventHitBuilder SetEventValue(long value) { return this; }

    public EventHitBuilder SetCustomDimension(int index, string value) { return this; }

    public EventHitBuilder SetCustomMetric(int index, string value)
    {
        customMetrics[index] = value;
        return this;
    }

    /// <summary>The custom metrics by index; changes to it change the hit.</summary>
    public Dictionary<int, string> GetCustomMetrics() { return customMetrics; }
}
