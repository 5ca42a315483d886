// Stand-in for Google Analytics for Unity (outside library): the tracker keeps the custom dimensions and metrics and sends nothing.
using System.Collections.Generic;
using UnityEngine;

public class GoogleAnalyticsV4 : MonoBehaviour
{
    public static GoogleAnalyticsV4 instance;

    public string bundleVersion;

    public static GoogleAnalyticsV4 getInstance()
    {
        return instance;
    }

    private void Awake()
    {
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public void StartSession()
    {
    }

    public void StopSession()
    {
    }

    /// <summary>
    /// This stub leaves LogEvent empty, so nothing is sent, unlike the plugin, which sends the
    /// event hit.
    /// </summary>
    public void LogEvent(EventHitBuilder builder)
    {
    }

    public void SetAppLevelOptOut(bool optOut)
    {
    }
}

public class EventHitBuilder
{
    private readonly Dictionary<int, string> customDimensions = new Dictionary<int, string>();
    private readonly Dictionary<int, string> customMetrics = new Dictionary<int, string>();

    public EventHitBuilder SetEventCategory(string eventCategory)
    {
        return this;
    }

    public EventHitBuilder SetEventAction(string eventAction)
    {
        return this;
    }

    public EventHitBuilder SetEventLabel(string eventLabel)
    {
        return this;
    }

    public EventHitBuilder SetEventValue(long eventValue)
    {
        return this;
    }

    public EventHitBuilder SetCustomDimension(int dimensionNumber, string value)
    {
        customDimensions[dimensionNumber] = value;
        return this;
    }

    public EventHitBuilder SetCustomMetric(int metricNumber, string value)
    {
        customMetrics[metricNumber] = value;
        return this;
    }

    public Dictionary<int, string> GetCustomDimensions()
    {
        return customDimensions;
    }

    public Dictionary<int, string> GetCustomMetrics()
    {
        return customMetrics;
    }
}
