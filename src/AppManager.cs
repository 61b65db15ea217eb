/*
 * Sets app-wide runtime settings at startup. It registers a callback that stamps server request
 * forms with client version, platform, name-test value, Amplitude session id and Kongregate
 * identity, and it caps frame rate and resolution. Once all managers report ready, it logs an
 * app_event with load time to the cortex.
 */
using UnityEngine;
using System.Collections;

[AddComponentMenu("Tyrant/Managers/App Manager")]
public class AppManager : GameManager {
	public bool ResetButtonActive;
	[SerializeField]
	public int NAME_TEST;
	[SerializeField]
	public bool FORCE_TRANSITION;

	string android_id;
	public string ANDROID_BUNDLE = "com.example.mobile.havoc.google";

	public const string PREMIUM_CURRENCY_ICON = "icon_currency_hard";
	public const string SOFT_CURRENCY_ICON = "icon_currency_soft";

	public string AndroidID {
		get {
			// Clears the field and returns an empty string on every read.
			android_id = string.Empty;
			return android_id;
		}
	}

	public string ImageUrl {
		get {
			return "https://cdn.example/havoc/images/";
		}
	}

	public override void Startup() {
		// Listen for the ready event
		Messenger.AddListener("MANAGERS_BECAME_READY", OnManagersBecameReady);
		// Registers APIFields to add shared fields to server request forms; those forms read
		// Managers.Analytics.SessionId.
		SynapseServer.RegisterCommonAPIFields(APIFields);

		_status = TManagerStatus.Started;

		QualitySettings.vSyncCount = 0;
		
		Application.targetFrameRate = 45;
	
		int fixHeight = 1920;
		// Keeps the screen's aspect ratio at a 1920 height: a 1440x2560 screen gives
		// 1920*1440/2560 = 1080, so the app switches to 1080x1920 fullscreen; screens 1920 tall or
		// shorter keep their resolution.
		int fixWidth = fixHeight * Screen.currentResolution.width / Screen.currentResolution.height;

		if(Screen.currentResolution.height > fixHeight) {
			Screen.SetResolution(fixWidth, fixHeight, true);
		}
	}

	public override void Shutdown() {
		Messenger.RemoveListener("MANAGERS_BECAME_READY", OnManagersBecameReady);
		_status = TManagerStatus.Shutdown;
	}

	void APIFields(WWWForm form) {
		form.AddField("client_version", AppInfo.CLIENT_VERSION);
		form.AddField("platform", getPlatformKey());
		form.AddField("name_test", NAME_TEST);
		form.AddField("session_id", Managers.Analytics.SessionId);

		KongregateAPI api = KongregateAPI.GetAPI();
		if(api != null && api.IsReady()) {
			if (!api.Services.IsGuest()) {
				form.AddField ("kong_id", "" + api.Services.GetUserId ());
				form.AddField ("kong_token", "" + api.Services.GetGameAuthToken ());
				form.AddField ("kong_name", "" + api.Services.GetUsername ());
			}
		}

		if (api != null && api.IsReady()) {
			form.AddField ("kong_vars", "" + api.Analytics.GetAutoPropertiesJSON());
		}
	}

	protected void OnManagersBecameReady() {
		// Send begin session to the cortex
		Hashtable args = new Hashtable();
		args.Add ("init", "1");
		// Milliseconds since initialization started, truncated by the int cast: 2.3456 s gives
		// 2345.
		args.Add ("time_to_load", (int) ((Time.time - Managers.Initialization.StartTime) * 1000));
		args.Add ("startup", "1");
		Managers.Analytics.logCortexEvent("app_event", args);
	}

	public static string getPlatformKey() {
		// Any build that is not an Amazon build reports Droid.
		if(AppInfo.IsAmazonBuild) {
			return "Amazon";
		}
		return "Droid";
	}
}
