// Stand-in for the Kongregate mobile SDK for Unity (global KongregateAPI): sign-in is ready at once with a guest
// player (user id 0, "Guest"), or with the signed-in player that the environment variable HAVOC_KONG_USER names
// ("ID NAME", read when asked), and a game auth token made once per process. After Initialize, on a following frame,
// the events the game handles (ready, user changed, game auth token changed) go to the listener object set with
// SetEventListener, by GameObject.SendMessage as the real SDK does. Analytics calls are recorded in memory
// (Analytics.Sent); no receipt ever verifies (unpaid). Opening the guild chat window asks the game for a character
// token (the character-token request event) and logs the token it sets; other windows, buttons and settings do
// nothing.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public class KongregateAPI
{
    private static KongregateAPI _api;

    private string _listenerObject;
    private string _listenerMethod;

    public ServicesAPI Services { get; } = new ServicesAPI();
    public AnalyticsAPI Analytics { get; } = new AnalyticsAPI();
    public MobileAPI Mobile { get; } = new MobileAPI();
    public StatsAPI Stats { get; } = new StatsAPI();
    public MtxAPI Mtx { get; } = new MtxAPI();

    /// <summary>Set before Initialize; kept, not used.</summary>
    public static class Settings
    {
        public static bool WebEnabled;
        public static bool GuildChat;
        public static bool Debug;
        public static bool ButtonCalcScreenCoordinates;
        public static string DefaultPanelTransition;
        public static string ApiDomain;
        public static string KeenProjectId;
        public static string KeenWriteKey;
        public static int SwrveAppId;
        public static string SwrveApiKey;
        public static Dictionary<string, object> SwrveConfig;
        public static string DeltaEnvironmentKey;
        public static string DeltaCollectUrl;
        public static string DeltaEngageUrl;
        public static string KongAnalyticsKey;
        public static string KongAnalyticsId;
        public static string AdjustAppToken;
        public static string AdjustEnvironment;
        public static Dictionary<string, object> AdjustEventTokenMap;
    }

    public static KongregateAPI Initialize(long gameId, string apiKey)
    {
        return _api ??= new KongregateAPI();
    }

    /// <summary>Null until Initialize.</summary>
    public static KongregateAPI GetAPI()
    {
        return _api;
    }

    public bool IsReady()
    {
        return true;
    }

    /// <summary>The API sends its events to method on the GameObject with this name; the sign-in events follow on
    /// the next frame.</summary>
    public void SetEventListener(string gameObjectName, string method)
    {
        _listenerObject = gameObjectName;
        _listenerMethod = method;
        StandInLoop.Later(sendSignInEvents);
    }

    private void sendSignInEvents()
    {
        send("KONG_API_EVENT_READY", "KONG_API_EVENT_USER_CHANGED", "KONG_API_EVENT_GAME_AUTH_TOKEN_CHANGED");
    }

    private void send(params string[] eventNames)
    {
        var listener = GameObject.Find(_listenerObject);
        if (listener == null)
        {
            UnityEngine.Debug.LogWarning("Kongregate: no event listener object named " + _listenerObject);
            return;
        }
        foreach (string eventName in eventNames)
            listener.SendMessage(_listenerMethod, eventName);
    }

    /// <summary>The game's acknowledgement of an event.</summary>
    public void MessageReceived(string eventName)
    {
    }

    public void OnPause()
    {
    }

    public void OnResume()
    {
    }

    public class ServicesAPI
    {
        private static readonly string _gameAuthToken = Guid.NewGuid().ToString("N");

        /// <summary>The signed-in player, "ID NAME" from HAVOC_KONG_USER; null for a guest.</summary>
        private static string[] signedIn()
        {
            string user = Environment.GetEnvironmentVariable("HAVOC_KONG_USER");
            return string.IsNullOrWhiteSpace(user) ? null : user.Trim().Split(' ', 2);
        }

        public bool IsGuest()
        {
            return signedIn() == null;
        }

        public long GetUserId()
        {
            string[] user = signedIn();
            return user == null ? 0 : long.Parse(user[0]);
        }

        public string GetUsername()
        {
            string[] user = signedIn();
            return user == null ? "Guest" : user.Length > 1 ? user[1] : user[0];
        }

        public string GetGameAuthToken()
        {
            return _gameAuthToken;
        }

        public bool HasKongPlus()
        {
            return false;
        }

        /// <summary>The guild chat's token: logged, not kept.</summary>
        public void SetCharacterToken(string characterToken)
        {
            UnityEngine.Debug.Log("Kongregate: character token set");
        }
    }

    public class AnalyticsAPI
    {
        /// <summary>Stand-in record of every analytics call, one line each: the call's name and its arguments as
        /// JSON.</summary>
        public readonly List<string> Sent = new List<string>();

        private void record(string call, params object[] args)
        {
            Sent.Add(call + " " + JsonConvert.SerializeObject(args));
        }

        public void Start()
        {
        }

        public void SetCommonProperties(Dictionary<string, object> commonProperties)
        {
            record("SetCommonProperties", commonProperties);
        }

        public string GetInstallReferrer()
        {
            return string.Empty;
        }

        public string GetAutoPropertiesJSON()
        {
            return "{}";
        }

        public void AddEvent(string eventName)
        {
            record("AddEvent", eventName);
        }

        public void AddEvent(string eventName, Dictionary<string, object> eventParams)
        {
            record("AddEvent", eventName, eventParams);
        }

        public void StartPurchase(string productId, int quantity, Dictionary<string, object> eventParams)
        {
            record("StartPurchase", productId, quantity, eventParams);
        }

        public void FinishPurchase(string resultCode, string transactionId, Dictionary<string, object> eventParams)
        {
            record("FinishPurchase", resultCode, transactionId, eventParams);
        }

        public void FinishPurchaseWithProductId(string resultCode, string productId, string receipt, Dictionary<string, object> eventParams)
        {
            record("FinishPurchaseWithProductId", resultCode, productId, receipt, eventParams);
        }

        // A/B test resources: none are served, so every lookup gives its default.
        public string GetResourceAsString(string resource, string attribute, string defaultValue)
        {
            return defaultValue;
        }

        public int GetResourceAsInt(string resource, string attribute, int defaultValue)
        {
            return defaultValue;
        }

        public float GetResourceAsFloat(string resource, string attribute, float defaultValue)
        {
            return defaultValue;
        }

        public bool GetResourceAsBool(string resource, string attribute, bool defaultValue)
        {
            return defaultValue;
        }
    }

    public class MobileAPI
    {
        /// <summary>The guild chat needs the player's character token: the game is asked for it on the next frame.</summary>
        public void OpenKongregateWindow(string target = null)
        {
            UnityEngine.Debug.Log("Kongregate: open window " + (target ?? "home"));
            if (target == "guild_chat")
                StandInLoop.Later(() => _api.send("KONG_API_EVENT_CHARACTER_TOKEN_REQUEST"));
        }

        public void ButtonHide()
        {
        }

        public void ButtonSetNativeRendering(bool nativeRendering)
        {
        }
    }

    public class StatsAPI
    {
        /// <summary>Stand-in record of the submitted stats.</summary>
        public readonly List<KeyValuePair<string, long>> Submitted = new List<KeyValuePair<string, long>>();

        public void Submit(string statName, long value)
        {
            Submitted.Add(new KeyValuePair<string, long>(statName, value));
        }
    }

    public class MtxAPI
    {
        /// <summary>No Kongregate receipt is ever valid here.</summary>
        public string ReceiptVerificationStatus(string transactionId)
        {
            return "INVALID";
        }
    }
}
