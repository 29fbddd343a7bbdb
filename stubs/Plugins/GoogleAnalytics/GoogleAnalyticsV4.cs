// Google Analytics plug-in stand-in: the tracker lives across scene loads and keeps the events logged to it; it sends nothing.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The analytics tracker; it keeps the events logged, each as it was when logged, and sends nothing.
/// </summary>
public class GoogleAnalyticsV4 : MonoBehaviour
{
    static GoogleAnalyticsV4 instance;

    public string bundleVersion;

    /// <summary>The events logged, oldest first.</summary>
    public readonly List<EventHitBuilder> Events = new List<EventHitBuilder>();

    /// <summary>The tracker set up in the scene, or null.</summary>
    public static GoogleAnalyticsV4 getInstance() { return instance; }

    /// <summary>The tracker is kept across scene loads, as the plug-in keeps it.</summary>
    protected void Awake()
    {
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public void StartSession() { }

    public void StopSession() { }

    public void LogEvent(EventHitBuilder builder) { Events.Add(builder.Copy()); }
}

/// <summary>
/// Builds an event hit: category, action, label, value, custom dimensions and metrics.
/// </summary>
public class EventHitBuilder
{
    string category = "", action = "", label = "";
    long value;
    readonly Dictionary<int, string> customDimensions = new Dictionary<int, string>();
    readonly Dictionary<int, string> customMetrics = new Dictionary<int, string>();

    public EventHitBuilder SetEventCategory(string category) { this.category = category; return this; }

    public EventHitBuilder SetEventAction(string action) { this.action = action; return this; }

    public EventHitBuilder SetEventLabel(string label) { this.label = label; return this; }

    public EventHitBuilder SetEventValue(long value) { this.value = value; return this; }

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

    public string GetEventCategory() { return category; }

    public string GetEventAction() { return action; }

    public string GetEventLabel() { return label; }

    public long GetEventValue() { return value; }

    /// <summary>The custom dimensions by index.</summary>
    public Dictionary<int, string> GetCustomDimensions() { return customDimensions; }

    /// <summary>The custom metrics by index; changes to it change the hit.</summary>
    public Dictionary<int, string> GetCustomMetrics() { return customMetrics; }

    /// <summary>The hit as it is now; later changes to this builder leave the copy alone.</summary>
    internal EventHitBuilder Copy()
    {
        EventHitBuilder copy = new EventHitBuilder { category = category, action = action, label = label, value = value };
        foreach (KeyValuePair<int, string> d in customDimensions) copy.customDimensions[d.Key] = d.Value;
        foreach (KeyValuePair<int, string> m in customMetrics) copy.customMetrics[m.Key] = m.Value;
        return copy;
    }
}
