/*
 * Connects the game to the Kongregate mobile API. It configures and starts the API when the object
 * is enabled, passes pause and resume on to it, and handles its event messages. Events from the
 * API reach HandleKongregateEvent by name and update the cached account fields and the _hasLogged
 * flag. They also hand login, resync and restart decisions to the Managers and Startup classes,
 * and settle pending receipt verifications. Only the first enabled instance survives and lives
 * across scene loads. Later copies destroy themselves.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;

using UnityEngine;

using DorvaDex;

using Debug = UnityEngine.Debug;

public class KongGameObject : MonoBehaviour {
	/// <summary>
	/// Reads false while no instance has been enabled, so callers can query it before this object
	/// exists.
	/// </summary>
	public static bool HasLogged {
		get { return _instance == null ? false : _instance._hasLogged; }
	}

	// variables that identify our player accounts
	private string mAuthToken;
	private long mUserId;
	private string mUsername;
	private bool mHasKongPlus;
	private bool mGuest;

	// variables for our native application and services
	private bool mRecentPurchase;
	private bool mPurchaseReady;
	private bool mHasGun;

	private bool mInventory;
	private bool mKongregateWindowOpen;
	/// <summary>
	/// Maps a verification key to its pending purchase. Each value is cast to GooglePurchase when
	/// it settles, so only objects of that type may be stored here.
	/// </summary>
	private Dictionary<string, object> mTransactionsInVerification = new Dictionary<string, object>();
	private Stopwatch mPlayTimer;
	private string mCustomStatId = "Score";
	private string mCustomStatValue = "10";
	private int mCustomAnalyticValue = 1;

	[SerializeField]
	private Managers managers;

	private bool _hasLogged;
    private static KongGameObject _instance;

	/// <summary>
	/// The singleton check runs before anything else, so a duplicate object returns before it can
	/// reconfigure or reinitialize the API. All Settings values are assigned before Initialize,
	/// which is the order the API needs to pick them up.
	/// </summary>
	private void OnEnable() {
		if (_instance != null) {
            Destroy(gameObject);
            return;
        }

		_instance = this;
        DontDestroyOnLoad(gameObject);

		KongregateAPI.Settings.WebEnabled = true;
		KongregateAPI.Settings.GuildChat = true;
		KongregateAPI.Settings.DefaultPanelTransition = "slideFromLeft";
		KongregateAPI.Settings.Debug = AppInfo.DevMode;

		// Make Kongregate Mobile Buttons render with Unity based coordinates
		KongregateAPI.Settings.ButtonCalcScreenCoordinates = true;

		// Configure the API to initialize new services
		KongregateAPI.Settings.ApiDomain = GetAPIDomain();
		KongregateAPI.Settings.KeenProjectId = GetKeenProjectId();
		KongregateAPI.Settings.KeenWriteKey = GetKeenWriteKey();
		KongregateAPI.Settings.SwrveAppId = GetSwrveAppId();
		KongregateAPI.Settings.SwrveApiKey = GetSwrveApiKey();
		KongregateAPI.Settings.SwrveConfig = new Dictionary<string, object> {
			{ "swrve.senderId", GetSwrveSenderId() }
		};

		KongregateAPI.Settings.DeltaEnvironmentKey = AppInfo.DeltaDnaEnvironmentKey;
		KongregateAPI.Settings.DeltaCollectUrl = AppInfo.DeltaDnaCollectUrl;
		KongregateAPI.Settings.DeltaEngageUrl = AppInfo.DeltaDnaEngageUrl;
		KongregateAPI.Settings.KongAnalyticsKey = AppInfo.DeltaDnaAnalyticsKey;
		KongregateAPI.Settings.KongAnalyticsId = AppInfo.DeltaDnaAnalyticsID;

		KongregateAPI.Settings.AdjustAppToken = GetAdjustAppToken();
		// DevMode chooses the environment for the whole run. For example, DevMode true sends
		// "sandbox" and DevMode false sends "production".
		KongregateAPI.Settings.AdjustEnvironment = AppInfo.DevMode ? "sandbox" : "production";
		KongregateAPI.Settings.AdjustEventTokenMap = GetAdjustEventTokenMap();

		// Initialize and get API singleton
		KongregateAPI api = KongregateAPI.Initialize(GetGameId(), GetAPIKey());
		
		// Recieve Events from the API
		// Pass in this game object's name, and this class's method that the API
		// should forward the event message to
		api.SetEventListener(gameObject.name, "HandleKongregateEvent");
		// The event listener is registered by the object's name and a method name given as a
		// string. Renaming this GameObject or HandleKongregateEvent silently stops event delivery.
		api.OnResume();

		api.Analytics.Start();
		// Create a common set of properties for use in all analytic events
		Dictionary<string, object> commonProps = Managers.Analytics.CommonProperties;
		// The common properties are read once at enable time. Later changes to
		// Managers.Analytics.CommonProperties reach the API only if they are set again.
		api.Analytics.SetCommonProperties(commonProps);

		api.Mobile.ButtonSetNativeRendering(false);

		Debug.Log("Install Referrer is: " + api.Analytics.GetInstallReferrer());
	}

    /// <summary>
    /// Builds the same fixed set of purchase fields on every call, no matter which product was
    /// bought. It is sent with both successful and failed receipt results.
    /// </summary>
    Dictionary<string, object> getPurchaseFields()
    {
        Dictionary<string, object> data = new Dictionary<string, object> {
			{ "hard_currency_change", 5 },
			{ "soft_currency_change", 10 },
			{ "type", "Gold Pack" },
			{ "discount_percent", 12.5 },
            { "context_of_offer", "StoreFront" },
			{ "resources_change", new object[] {
                    new Dictionary<string, object> {
						{ "resource_type", "card" },
						{ "resource_subtype", "King of Carrots" },
						{ "resource_quantity", 1 },
						{ "source_type", "Battle Win" }
					},
					new Dictionary<string, object> {
						{ "resource_type", "PvE Energy" },
						{ "resource_subtype", null },
						{ "resource_quantity", 20 },
						{ "source_type", "Card" }
					}
				}
			}
		};
        return data;
    }

	/// <summary>
	/// Forwards Unity's pause and resume to the API. It relies on OnEnable having already called
	/// Initialize so that GetAPI has an instance to return.
	/// </summary>
	private void OnApplicationPause(bool pausing) {
		Debug.Log("OnApplicationPause: " + pausing);
		KongregateAPI api = KongregateAPI.GetAPI();
		
		// Tell the API whether the application is pausing or resuming.
		if(pausing) {
			api.OnPause();
		} else {
			api.OnResume();
		}
	}

	/**
	 * Here is where we recieve Kongregate Events
	 */
	private void HandleKongregateEvent(string eventName) {
		// Called by the API through the listener registered in OnEnable. A restart is only flagged
		// inside the switch and is carried out after MessageReceived, so the event is acknowledged
		// first.
		Debug.Log("HandleKongregateEvent: " + eventName);
		
		KongregateAPI api = KongregateAPI.GetAPI();
		
		bool restart = false;
		// Find out what event was fired.
		switch(eventName) {

			/**
			 * This is the first event that will be sent to your game after it
			 * is loaded
			 */
			case "KONG_API_EVENT_READY":
				Debug.Log("Kongregate API is ready");
				Debug.Log("Kongregate Auto props as JSON: " + api.Analytics.GetAutoPropertiesJSON());
                // The login is only started while the managers are not yet ready. Either a guest
                // session or an existing auth token counts as logged in.
                if (!AbstractManagers.IsReady)
                {
                    if (api.Services.IsGuest() || api.Services.GetGameAuthToken() != null)
                    {
                        _hasLogged = true;
                        Managers.Authentication.OnKongLogged();
                    }
                }
				break;

			// sent when the users is logged in as a guest and then logs in
			case "KONG_API_EVENT_USER_CHANGED":
				mUserId = api.Services.GetUserId();
				mUsername = api.Services.GetUsername();
				mGuest = api.Services.IsGuest();
				mHasKongPlus = api.Services.HasKongPlus();

				UnityEngine.Debug.Log("user " + mUserId + " " + (mGuest ? "is" : "is not") + " a guest");

				// A logged-in user who becomes a guest after the managers are ready gets their
				// sync state reset. The guild update is broadcast in every case.
				if (_hasLogged && mGuest && AbstractManagers.IsReady) {
					Managers.Authentication.ResetSync();
				}

				Messenger.Broadcast("MY_GUILD_UPDATED");
				break;


			case "KONG_API_EVENT_CHARACTER_TOKEN_REQUEST":
				UnityEngine.Debug.Log("Kongregate API requesting character token");
				Messenger.Broadcast("CHARACTER_TOKEN_REQUEST");

				break;

			case "KONG_API_EVENT_NOTIFICATION_COUNT_UPDATED":
				UnityEngine.Debug.Log("Kongregate API updated notification count");
				Messenger.Broadcast("NEW_GUILD_ACTIVITY");

				break;

			// Whenever the AuthToken changes, here we get the new copy of it
			case "KONG_API_EVENT_GAME_AUTH_TOKEN_CHANGED":
				mUserId = api.Services.GetUserId();
				mAuthToken = api.Services.GetGameAuthToken();
				mGuest = api.Services.IsGuest();
				UnityEngine.Debug.Log("user " + mUserId + " " + (mGuest ? "is" : "is not") + " a guest");
				UnityEngine.Debug.Log("game auth has changed");
				// After startup, a token change restarts the game so it can reload under the new
				// identity. Before startup, the first token starts the login, and later changes
				// only update the cached fields.
				if (AbstractManagers.IsReady) {
					_hasLogged = true;
					restart = true;
				} else if (!_hasLogged) {
					_hasLogged = true;
                    Managers.Authentication.OnKongLogged();
				}
				break;

			case "KONG_API_EVENT_OPENING_KONGREGATE":
				UnityEngine.Debug.Log("Kongregate Window is opening - pausing logic and sound");
				mKongregateWindowOpen = true;
				break;


			case "KONG_API_EVENT_CLOSED_KONGREGATE":
				UnityEngine.Debug.Log("Kongregate Window is closed - resuming logic and sound");
				mKongregateWindowOpen = false;
				break;
			
			case "KONG_API_EVENT_USER_INVENTORY":
				mInventory = true;
				break;

			case "KONG_API_EVENT_SERVICE_UNAVAILABLE":
				// An unavailable service still counts as logged, so startup can go on without
				// Kongregate.
				if (!_hasLogged) {
					_hasLogged = true;
                    Managers.Authentication.OnKongLogged();
				}
				UnityEngine.Debug.Log("Kongregate Service Unavailable");
				break;
			case "KONG_API_EVENT_RECEIPT_VERIFICATION_COMPLETED":
				UnityEngine.Debug.Log("A receipt has finished verification");
				// Builds a fresh dictionary instead of removing entries during the foreach,
				// because the enumerated collection cannot be changed mid-loop. Only keys still
				// "PROCESSING" are copied over.
				Dictionary<string, object> newTxns = new Dictionary<string, object>();
				foreach (string key in mTransactionsInVerification.Keys)
				{
					string status = api.Mtx.ReceiptVerificationStatus(key);
					// Any settled status ends tracking and consumes the product. FinishPurchase is
					// only sent for "VALID" and "INVALID". Any other settled status is consumed
					// without a report.
					if(status != "PROCESSING")
					{
						Debug.Log("Verification for " + key + " is " + status);
						GooglePurchase purchase = (GooglePurchase)mTransactionsInVerification[key];

						if(status == "VALID")
						{
							KongregateAPI.GetAPI().Analytics.FinishPurchase("SUCCESS", purchase.originalJson, getPurchaseFields());
						}
						else if(status == "INVALID")
						{
							KongregateAPI.GetAPI().Analytics.FinishPurchase("RECEIPT_FAIL", purchase.originalJson, getPurchaseFields());
						}

						GoogleIAB.consumeProduct(purchase.productId);
						mPurchaseReady = true;
					} else {
						Debug.Log("Still waiting on verification for " + key);
						newTxns[key] = mTransactionsInVerification[key];
					}
				}
				mTransactionsInVerification = newTxns;
				break;

			case "KONG_API_EVENT_SWRVE_RESOURCES_UPDATED":
				Debug.Log("abtest string value: " + api.Analytics.GetResourceAsString("test_resource", "string_attr", "n/a"));
				Debug.Log("   abtest int value: " + api.Analytics.GetResourceAsInt("test_resource", "int_attr", 0));
				Debug.Log(" abtest float value: " + api.Analytics.GetResourceAsFloat("test_resource", "float_attr", 0.0f));
				Debug.Log("  abtest bool value: " + api.Analytics.GetResourceAsBool("test_resource", "bool_attr", false));
				break;
		}

		// This runs for every event name, including names not matched by the switch.
		api.MessageReceived(eventName);
		if (restart) {
			Startup.RestartGame();
		}
	}

	private long GetGameId() {
		return AppInfo.KongAppID;
	}

	private string GetAPIKey() {
		return AppInfo.KongApiKey;
	}

	// indicates which host the API should pull data from.
	// a KongregateConstants type, when present, overrides the default.
	private string GetAPIDomain() {
		// Type.GetType with an unqualified name looks in the executing assembly and mscorlib. When
		// the type is found, it must declare a static string field named KONGREGATE_API_DOMAIN.
		Type constants = Type.GetType("KongregateConstants");
		if(constants == null) {
			return "m.kongregate.com";
		} else {
			return (string) constants.GetField("KONGREGATE_API_DOMAIN").GetValue(null);
		}
	}

	private string GetGooglePublicKey() {
		// Uses the same reflection lookup as GetAPIDomain. When the type is present, it reads
		// KONGREGATE_GOOGLE_PUBLIC_KEY.
		Type constants = Type.GetType("KongregateConstants");
		if(constants == null) {
			return "your-public-key";
		} else {
			return (string) constants.GetField("KONGREGATE_GOOGLE_PUBLIC_KEY").GetValue(null);
		}
	}

	private string GetKeenProjectId() {
		return AppInfo.KeenId;
	}

	private string GetKeenWriteKey() {
		return AppInfo.KeenKey;
	}

	private string GetAppleId() {
		return AppInfo.AppleIDKey;
	}

	private int GetSwrveAppId() {
		return AppInfo.SwrveId;
	}

	private string GetSwrveApiKey() {
		return AppInfo.SwrveKey;
	}
	
	private string GetSwrveSenderId() {
		// The numeric sender ID is turned into text because it is stored as a string in the
		// SwrveConfig dictionary.
		return AppInfo.SwrveSenderID.ToString();
	}
	
	// needed to set up Adjust in the API.
	private string GetAdjustAppToken() {
		return "YOUR_ADJUST_APP_TOKEN";
	}
	
	// needed to set up Adjust in the API.
    private Dictionary<string, object> GetAdjustEventTokenMap() {
        return new Dictionary<string, object>() {
			{ "sale", "YOUR_SALE_EVENT_TOKEN" }, 
			{ "install", "YOUR_INSTALL_EVENT_TOKEN" },
            { "session", "YOUR_SESSION_EVENT_TOKEN" }
        };
    } 
}
