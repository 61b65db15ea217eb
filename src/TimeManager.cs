using System;
using DorvaDex.Data;
using UnityEngine;

/// <summary>
/// The server's clock. Every API reply carries the server time in "time" (unix seconds); from
/// the last one, seconds counts on with real time. Until the first reply it reads the device
/// clock, so messages can be signed before this manager's own stage.
/// </summary>
public class TimeManager : GameManager
{
	private bool _synced;
	private long _serverSeconds;
	private float _syncedAt;

	/// <summary>
	/// Now, in unix seconds, by the server's clock.
	/// </summary>
	public long seconds
	{
		get
		{
			if (!_synced)
				return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
			return _serverSeconds + (long)(Time.realtimeSinceStartup - _syncedAt);
		}
	}

	public override void Startup()
	{
		_status = TManagerStatus.Started;
	}

	public override void Shutdown()
	{
		_status = TManagerStatus.Shutdown;
	}

	public override void OnAPIResponse(JSONObject json)
	{
		if (json.HasField("time"))
		{
			_serverSeconds = json.ToJSONLong("time");
			_syncedAt = Time.realtimeSinceStartup;
			_synced = true;
		}
	}
}
