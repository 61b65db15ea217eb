// Stand-in for the Amplitude Unity SDK (global Amplitude): nothing is sent anywhere; each call is recorded in memory
// (Sent). The session id is fixed for the process.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

public class Amplitude
{
    private static readonly long _sessionId = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

    public static Amplitude Instance { get; } = new Amplitude();

    public bool logging;

    /// <summary>Stand-in record of every call, one line each: the call's name and its arguments as JSON.</summary>
    public readonly List<string> Sent = new List<string>();

    private void record(string call, params object[] args)
    {
        Sent.Add(call + " " + JsonConvert.SerializeObject(args));
    }

    public void init(string apiKey)
    {
        record("init", apiKey);
    }

    public void setUserId(string userId)
    {
        record("setUserId", userId);
    }

    public void logEvent(string evt, IDictionary<string, object> properties)
    {
        record("logEvent", evt, properties);
    }

    public void logRevenue(string productId, int quantity, double price)
    {
        record("logRevenue", productId, quantity, price);
    }

    public long getSessionId()
    {
        return _sessionId;
    }
}
