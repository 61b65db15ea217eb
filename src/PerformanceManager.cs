using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using DorvaDex.Data;

/// <summary>
/// Times the segments of a session (screens, popups, the whole session): how long each spends
/// loading and how long active, and sends the totals with recordPerformanceData every
/// send_interval seconds. What is measured comes from performance_settings; without them nothing
/// is.
/// </summary>
[AddComponentMenu("Tyrant/Managers/Performance Manager")]
public class PerformanceManager : GameManager
{
	private enum SegmentState { Dormant, Loading, Active }

	private class Segment
	{
		public SegmentState State = SegmentState.Dormant;
		public float StateStart;
		public float Loading;
		public float Active;
		public int Count;
	}

	private ServicePerformanceSettings _settings;
	private readonly Dictionary<string, Segment> _segments = new Dictionary<string, Segment>();
	private float _lastSendTime;

	public override void Startup()
	{
		PopupManager.PerformanceTrackingOnBeginLoad = MarkSegmentLoading;
		PopupManager.PerformanceTrackingOnEndLoad = MarkSegmentActive;
		PopupManager.PerformanceTrackingOnClose = MarkSegmentDormant;
		_lastSendTime = Time.realtimeSinceStartup;
		_status = TManagerStatus.Started;
	}

	public override void Shutdown()
	{
		PopupManager.PerformanceTrackingOnBeginLoad = null;
		PopupManager.PerformanceTrackingOnEndLoad = null;
		PopupManager.PerformanceTrackingOnClose = null;
		_status = TManagerStatus.Shutdown;
	}

	public override void OnAPIResponse(JSONObject json)
	{
		if (json.HasField("performance_settings"))
		{
			_settings = new ServicePerformanceSettings(json.GetField("performance_settings"));
		}
	}

	private bool Measures(string name)
	{
		return _settings != null && !string.IsNullOrEmpty(name) && _settings.ShouldMeasureSegment(name);
	}

	private Segment Get(string name)
	{
		Segment segment;
		if (!_segments.TryGetValue(name, out segment))
		{
			segment = new Segment();
			_segments[name] = segment;
		}
		return segment;
	}

	/// <summary>
	/// Adds the time spent in the segment's current state up to now, and restarts its clock.
	/// </summary>
	private static void Accumulate(Segment segment, float now)
	{
		if (segment.State == SegmentState.Loading)
		{
			segment.Loading += now - segment.StateStart;
		}
		else if (segment.State == SegmentState.Active)
		{
			segment.Active += now - segment.StateStart;
		}
		segment.StateStart = now;
	}

	private void Mark(string name, SegmentState state)
	{
		if (!Measures(name))
		{
			return;
		}
		float now = Time.realtimeSinceStartup;
		Segment segment = Get(name);
		Accumulate(segment, now);
		if (state == SegmentState.Loading || (state == SegmentState.Active && segment.State == SegmentState.Dormant))
		{
			segment.Count++;
		}
		segment.State = state;
	}

	public void MarkSegmentLoading(string name)
	{
		Mark(name, SegmentState.Loading);
	}

	public void MarkSegmentActive(string name)
	{
		Mark(name, SegmentState.Active);
	}

	public void MarkSegmentDormant(string name)
	{
		Mark(name, SegmentState.Dormant);
	}

	private void Update()
	{
		if (_settings == null || !_settings.enabled || _settings.sendInterval <= 0)
		{
			return;
		}
		float now = Time.realtimeSinceStartup;
		if (now - _lastSendTime >= _settings.sendInterval)
		{
			_lastSendTime = now;
			SendPerformanceData(now);
		}
	}

	/// <summary>
	/// Sends {"segments":[{name, loading, active, count}]} (seconds) for the segments with time
	/// since the last send, then starts their totals again.
	/// </summary>
	private void SendPerformanceData(float now)
	{
		List<Dictionary<string, object>> report = new List<Dictionary<string, object>>();
		foreach (KeyValuePair<string, Segment> pair in _segments)
		{
			Segment segment = pair.Value;
			Accumulate(segment, now);
			if (segment.Loading <= 0 && segment.Active <= 0 && segment.Count == 0)
			{
				continue;
			}
			report.Add(new Dictionary<string, object>() {
				{ "name", pair.Key },
				{ "loading", segment.Loading },
				{ "active", segment.Active },
				{ "count", segment.Count }
			});
			segment.Loading = 0;
			segment.Active = 0;
			segment.Count = 0;
		}

		if (report.Count == 0)
		{
			return;
		}

		string text = JsonConvert.SerializeObject(new Dictionary<string, object>() { { "segments", report } });
		StartCoroutine(Service.RecordPerformanceData(new JSONObject(text)));
	}
}
