/*
 * Sends the game's init request at startup and handles later data refreshes. It checks the server
 * version and the minimum client version on responses, and logs app lifecycle analytics. Startup
 * sends InitGame. OnStartupComplete marks the manager Started only when the response carries no
 * error message and no forced upgrade is needed. Refresh fetches again once UpdateSeconds have
 * passed since the last local update, while ForceRefresh fetches unconditionally and UpdateGame
 * uses a callback that only checks for an upgrade. All three InitResponse callbacks go through
 * NeedsForcedUpgrade, which stores the response and runs CheckVersion, so a changed server version
 * prompts a restart.
 */
using UnityEngine;
using System;
using LanviMex.Utils;
using System.Collections;
using DorvaDex.Data;
using DorvaDex;

[AddComponentMenu("Tyrant/Managers/Initialization Manager")]
public class InitializationManager : GameManager
{
	protected string _version;
	protected float _lastLocalUpdateTime;
	/// <summary>
	/// For example, with the default of 3600, a Refresh made 30 minutes after the last update does
	/// nothing.
	/// </summary>
	public int UpdateSeconds = 3600; //Set in inspector
	/// <summary>
	/// Baseline for time_to_load after a refresh, for session_length on pause and quit, and for
	/// time_in_background on resume.
	/// </summary>
	protected float _startTime;
	private DateTime _sessionTimestamp;
	/// <summary>
	/// Minimum number of seconds between counted sessions in HandleNewSession.
	/// </summary>
	private int _sessionInterval = 5;

	public InitResponse LastResponse { get; set; }
	public GetVersionResponse LastVersionResponse { get; set; }

	public string Version { get { return _version; } }
	public float StartTime { get { return _startTime; } }
	/// <summary>
	/// Rounds elapsed realtime to whole seconds. For example, 3600.6 seconds gives 3601, which
	/// exceeds 3600, so NeedsUpdate is true.
	/// </summary>
	public int SecondsSinceLastUpdate { get { return Convert.ToInt32(Time.realtimeSinceStartup - _lastLocalUpdateTime); } }
	public bool NeedsUpdate { get { return SecondsSinceLastUpdate > UpdateSeconds; } }

    public override void Startup() {
		_lastLocalUpdateTime = Time.realtimeSinceStartup;
		Messenger<string>.Broadcast(MessengerEvents.LOADING_EVENT, "Getting user data...");

        StartCoroutine(GameManager.Service.InitGame(OnStartupComplete));
    }

	public override void Shutdown()
	{
		_status = TManagerStatus.Shutdown;
	}

	public void Refresh() {
		if (NeedsUpdate) {
			Debug.Log("Refresh init data");
			_lastLocalUpdateTime = Time.realtimeSinceStartup;
			_startTime = Time.realtimeSinceStartup;
			StartCoroutine(GameManager.Service.UpdateGame(OnInitialDataLoaded));
		}
	}

	public IEnumerator ForceRefresh() 
	{
		Debug.Log("Force Refresh init data");
		_lastLocalUpdateTime = Time.realtimeSinceStartup;
		// Resets only the update timer and leaves _startTime unchanged. The resulting time_to_load
		// is therefore measured from the last Refresh, pause or resume.
		yield return (StartCoroutine(GameManager.Service.UpdateGame(OnInitialDataLoaded)));
	}

    //Kreds update
    public void UpdateGame()
    {
        StartCoroutine(GameManager.Service.UpdateGame(OnDataUpdated));
    }

    void OnStartupComplete(InitResponse res)
	{
		// Only a failed result that carries a message stops startup here. A failure with an empty
		// message falls through to the upgrade check.
		if (!res.Response.Result && !string.IsNullOrEmpty(res.Response.ResultMessage))
		{
			Managers.Screen.Say(res.Response.ResultMessage);
			return;
		}

		if (NeedsForcedUpgrade(res))
		{
			Managers.Popup.Load<NewUpdatePopup>().Init().Show();
			return;
		}		

		HandleNewSession();

		Managers.Analytics.logCortexEvent("tutorial", "0", "10");

		// If the upgrade popup was shown, this line is never reached and the manager stays not
		// started.
		_status = TManagerStatus.Started;
	}

	void OnApplicationPause(bool pause)
	{
		Hashtable args = new Hashtable();
		// focus is "0" when pausing and "1" when resuming.
		args.Add("focus", string.Empty + (pause ? "0" : "1"));

		// session_length covers the time since _startTime. _startTime is then reset so the resume
		// event can measure background time from the pause, and reset again on resume so the next
		// session_length starts there.
		if (pause)
		{
			// time spent in app
			args.Add("session_length", (int)(Time.realtimeSinceStartup - _startTime));
			_startTime = Time.realtimeSinceStartup;

			Managers.Notification.ScheduleOnPauseNotifications();
		}
		else
		{
			float now = Time.realtimeSinceStartup;
			// time spent in background
			args.Add("time_in_background", (int)(now - _startTime));
			_startTime = now;
 			// A resume counts as a new session unless it falls within _sessionInterval seconds of
 			// the last counted one.
 			HandleNewSession();

			Managers.Notification.CancelAll();
		}

		Managers.Analytics.logCortexEvent("app_event", args);

		logNotifications();
	}

	void OnApplicationQuit()
	{
		Hashtable args = new Hashtable();
		args.Add("closed", "1");
		args.Add("session_length", (int)(Time.realtimeSinceStartup - _startTime));
		// Analytics and Notification are null-checked here, unlike in OnApplicationPause.
		if (Managers.Analytics != null)
		{
			Managers.Analytics.logCortexEvent("app_event", args);
		}

		logNotifications();

		if (Managers.Notification != null)
		{
			Managers.Notification.ScheduleOnPauseNotifications();
		}
	}

	void OnInitialDataLoaded(InitResponse res)
	{
		if (NeedsForcedUpgrade(res))
		{
			Managers.Popup.Load<NewUpdatePopup>().Init().Show();
		}
		
		Messenger.Broadcast(MessengerEvents.INITIAL_DATA_UPDATED);

		Hashtable args = new Hashtable();
		args.Add("init", "1");
		// time_to_load is logged as a float, unlike the int casts used for the session times.
		args.Add("time_to_load", Time.realtimeSinceStartup - _startTime);
		Managers.Analytics.logCortexEvent("app_event", args);
	}

    //Kreds update
    void OnDataUpdated(InitResponse res)
    {
        if (NeedsForcedUpgrade(res))
        {
            Managers.Popup.Load<NewUpdatePopup>().Init().Show();
        }
    }

    void logNotifications()
	{
		if (Managers.Player != null && Managers.Player.EnergyNotificationTime > 0)
		{
			Hashtable args = new Hashtable();
			args.Add("type", "2");
			args.Add("fire_time", Managers.Player.EnergyNotificationTime);
			Managers.Analytics.logCortexEvent("notification", args);
		}
	}

	void HandleNewSession()
	{
		// _sessionTimestamp starts at DateTime's default value, so the first call always counts. A
		// later call within 5 seconds is ignored, so a startup followed by an immediate resume
		// counts once.
		if (DateTime.Now.Subtract(_sessionTimestamp).TotalSeconds < _sessionInterval)
		{
			return;
		}
		_sessionTimestamp = DateTime.Now;
		Debug.Log("New Session event");
		// The session count persists across launches in PlayerPrefs.
		int session_count = PlayerPrefs.GetInt("session_count", 0);
		++session_count;
		PlayerPrefs.SetInt("session_count", session_count);
	}

	bool NeedsForcedUpgrade(InitResponse res)
	{
		LastResponse = res;
		// This also stores the response, and it may show the restart popup before the
		// minimum-version comparison runs.
		CheckVersion(res.Response.Version);

		// For example, a minimum of 5 against client version 4 forces the upgrade popup, while
		// equal versions do not.
		return res.MinimumClientVersion > AppInfo.CLIENT_VERSION;
	}


	void registerForNotifications(InitResponse res)
	{
	}

	void onUrbanAirshipSuccess()
	{
		Debug.Log("<***> Urban Airship Success");
	}

	void onUrbanAirshipFail(string pError)
	{
		Debug.Log("<***> Urban Airship Fail: " + pError);
	}

	void onNotificationReceived(System.Collections.IDictionary notification)
	{
		Debug.Log("<***> Notification Received: " + notification);
	}

	void onRegisterNotificationFail(string pError)
	{
		Debug.Log("<***> Remote Register Fail: " + pError);
	}

	void onRegisterNotificationSuccess(string deviceToken)
	{
		Debug.Log("<***> Remote Register S: " + deviceToken);
	}

	public void clearSpecialEvent()
	{
	}

	public void GetVersion()
	{
		StartCoroutine(GameManager.Service.GetVersionNumber(OnVersionRetrieved));
	}

	void OnVersionRetrieved(GetVersionResponse response)
	{
		CheckVersion(response.Response.Version);
		LastVersionResponse = response;
		Messenger.Broadcast(MessengerEvents.VERSION_UPDATED);
	}

	public void CheckVersion(string version)
	{
		Debug.Log("version retrieved: " + version);
		// During combat the check is skipped and _version is not updated, so the change is
		// detected on a later check outside combat.
		if (Managers.Screen.CurrentScreen == TScreen.Combat)
		{
			return;
		}

		if (string.IsNullOrEmpty(version) || version == string.Empty)
		{
			return;
		}

		// The first non-empty version is only recorded. A later, different version shows a message
		// popup whose callback restarts the game.
		if (!string.IsNullOrEmpty(_version) && _version != version)
		{
			Managers.Popup.Message(LocalizationUtil.LocalizeMessage("Animation Throwdown has been updated and will refresh now.", componentName: "Server Refresh Message"), null, (Popup p) =>
			{
				Restart();
			}, 4, 0, 600, 208, false);
		}

		_version = version;
	}

	public void Restart()
	{
		global::Startup.RestartGame();
	}
}
