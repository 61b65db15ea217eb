/*
 * Performance-measurement settings, built from JSON through Create or the JSON constructor.
 */
using DorvaDex.Data;

public class ServicePerformanceSettings: DorvaDex.Data.ServiceData
{
    public readonly bool enabled = true;
    public readonly int sendInterval = 30;
    private readonly System.Collections.Generic.List<string> segments = new System.Collections.Generic.List<string>();

    public ServicePerformanceSettings()
    {
    }

    public ServicePerformanceSettings(DorvaDex.Data.JSONObject json)
    {
        // Keys missing from the JSON give false and 0, not the field defaults of true and 30.
        enabled = json.ToJSONBool(nameof(enabled), false);
        sendInterval = json.ToJSONInt("send_interval", 0);
        segments = json.ToJSONStringList("segment");
    }

    public override DorvaDex.Data.ServiceData Create(DorvaDex.Data.JSONObject json)
    {
        return new ServicePerformanceSettings(json);
    }
    
    public bool ShouldMeasureSegment(string name)
    {
        // The segment list only lists exclusions: a listed name is not measured, and nothing is
        // measured when disabled.
        return enabled && !segments.Contains(name);
    }
}
