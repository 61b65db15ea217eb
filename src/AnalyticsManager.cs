/*
 * Sends gameplay and purchase analytics to the Kongregate API and to Amplitude, and forwards
 * cortex events to the game service. Common fields come in with API responses, are merged into a
 * dictionary that is saved to PlayerPrefs, and are added to each Amplitude event through
 * CommonProperties together with player id, age and client version. Named events go through
 * KAPI_SendEvent, which posts to Kongregate when its API exists and then passes the event to
 * Amplitude, subject to the config's enable flag and exclusion list. Startup initializes Amplitude
 * and subscribes to player updates, whose handler sets the Amplitude user id.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using Newtonsoft.Json;
using DorvaDex.Data;

[AddComponentMenu("Tyrant/Managers/Analytics Manager")]
public class AnalyticsManager : GameManager {
	/// <summary>
	/// Event tokens for SendAdjustEvent; a PlayerPrefs flag per token means each one is sent at
	/// most once per device.
	/// </summary>
	public const string ADJUST_TOKEN_REACHED_LEVEL_2 = "adjust.b6vgwo";
	public const string ADJUST_TOKEN_REACHED_LEVEL_3 = "adjust.qoxlei";
	public const string ADJUST_TOKEN_REACHED_LEVEL_4 = "adjust.y0t86o";
	public const string ADJUST_TOKEN_REACHED_LEVEL_5 = "adjust.jyrpm9";
	public const string ADJUST_TOKEN_JOINED_GUILD = "adjust.466g8g";
	public const string ADJUST_TOKEN_COMPLETED_ARENA_BATTLE = "adjust.12rcrl";
	public const string ADJUST_TOKEN_STARTED_COMBO_RESEARCH = "adjust.se5jd6";
	public const string ADJUST_TOKEN_COMPLETED_COMBO_RESEARCH = "adjust.fr2xut";
	public const string ADJUST_TOKEN_REACHED_MAP_2 = "adjust.pmygzc";
	public const string ADJUST_TOKEN_REACHED_MAP_3 = "adjust.gn0me7";
	public const string ADJUST_TOKEN_REACHED_MAP_4 = "adjust.7cw1mo";
	public const string ADJUST_TOKEN_REACHED_MAP_5 = "adjust.4riuyp";
	public const string ADJUST_TOKEN_UPGRADED_CARD = "adjust.klfhiz";
	public const string ADJUST_TOKEN_FUSED_CARD = "adjust.hizx6u";
	public const string ADJUST_TOKEN_RETAINED_DAY_2 = "adjust.iwdbm6";
	public const string ADJUST_TOKEN_RETAINED_DAY_3 = "adjust.hwro9j";

	/// <summary>
	/// Server-supplied fields, saved in PlayerPrefs under common_fields; Awake replaces the
	/// dictionary and OnAPIResponse merges new keys into it.
	/// </summary>
	private Dictionary<string,object> _commonFields = new Dictionary<string, object>();

	public Dictionary<string,object> CommonProperties {
		get {
			// Works on a copy so the three entries below never write into _commonFields; they
			// override any server values under the same keys.
			var fields = _commonFields.ToDictionary(entry => entry.Key, entry => entry.Value);
			fields["player_id"] = Managers.Authentication.UserID;
			fields["player_age"] = PlayerPrefs.GetInt("user_age");
			fields["client_version"] = AppInfo.CLIENT_VERSION;
			return fields;
		}
	}

	public int PlayerAge {
		// Reads the server-sent value in _commonFields, not the user_age PlayerPrefs entry that
		// CommonProperties uses, with 0 given as the fallback for an absent key.
		get { return Convert.ToInt32(_commonFields.GetOrDefault("player_age", 0)); }
	}

	public string SessionId {
		get { return Amplitude.Instance.getSessionId().ToString();}
	}

	/// <summary>
	/// Restores the saved common fields; the "{}" default makes a first run deserialize to an empty
	/// dictionary.
	/// </summary>
	protected override void Awake() {
		base.Awake();

		// Load common fields from PlayerPrefs
		_commonFields = JsonConvert.DeserializeObject<Dictionary<string,object>>(PlayerPrefs.GetString("common_fields", "{}"));
	}

	public override void Startup() {
		_status = TManagerStatus.Started;

		// Amplitude is set up before subscribing to player updates, because their handler sets the
		// Amplitude user id.
		initializeAmplitude();

		Messenger.AddListener("PLAYER_DATA_UPDATED", new Callback(onUserUpdate));
	}

	public override void Shutdown() {
		Messenger.RemoveListener("PLAYER_DATA_UPDATED", new Callback(onUserUpdate));
		_status = TManagerStatus.Shutdown;
	}

	public override void OnAPIResponse(DorvaDex.Data.JSONObject json) {
		Dictionary<string,object> fields = null;
		// Acts only when the response carries common_fields: incoming keys overwrite or extend the
		// stored ones, stored keys missing from the response are kept, the merged set is saved,
		// and Kongregate receives the full CommonProperties view.
		if (json.DeserializeField("common_fields", ref fields)) {
			foreach (var entry in fields) {
				_commonFields[entry.Key] = entry.Value;
			}

			string serialized = JsonConvert.SerializeObject(_commonFields);
			PlayerPrefs.SetString("common_fields", serialized);

			var kAPI = KongregateAPI.GetAPI();
			if(kAPI != null)
			{
				kAPI.Analytics.SetCommonProperties(CommonProperties);
			}
		}
	}

	protected void onUserUpdate()
	{
		// Uses the player manager's id, while CommonProperties reports the authentication
		// manager's id as player_id.
		Amplitude.Instance.setUserId(Managers.Player.UserID.ToString());
	}

	protected void initializeAmplitude()
	{
		string API_KEY = "YOUR_AMPLITUDE_API_KEY";
		
		// Dev builds report to a separate Amplitude key.
		if(AppInfo.DevMode)
		{
			API_KEY = "YOUR_AMPLITUDE_DEV_API_KEY";
		}

		Amplitude amplitude = Amplitude.Instance;
		amplitude.logging = true;
		amplitude.init(API_KEY);
	}



	public void OnEndSession() {
	}

	/// <summary>
	/// Adds Kongregate fields to a request form: account id, auth token and name only for non-guest
	/// users, and the auto-properties JSON whenever the API is ready.
	/// </summary>
	void getAPIFields(WWWForm form) {
		KongregateAPI api = KongregateAPI.GetAPI();
		if(api!=null && api.IsReady())
		{
			if (!api.Services.IsGuest()) {
				form.AddField ("kong_id", "" + api.Services.GetUserId ());
				form.AddField ("kong_token", api.Services.GetGameAuthToken ());
				form.AddField ("kong_name", api.Services.GetUsername ());
			}
		}

		if (api != null && api.IsReady()) {
			form.AddField ("kong_vars", api.Analytics.GetAutoPropertiesJSON());
		}
	}

	// Used to send a cortex event
	public void logCortexEvent(string eventName, string subCategory, string item_id) {
		// Skipped when there is no service or the authenticated user id is empty, so events sent
		// before login are dropped.
		if(GameManager.Service != null && !string.IsNullOrEmpty(Managers.Authentication.UserID) ) {
			StartCoroutine(GameManager.Service.LogEvent(eventName, subCategory, item_id));	
		}
	}

	public void logCortexEvent(string eventName, Hashtable args) {
		if(GameManager.Service != null && !string.IsNullOrEmpty(Managers.Authentication.UserID)) {
			StartCoroutine(GameManager.Service.LogEvent(eventName, args));
		}
	}

	// Sales Funnel:
	public void StartSale(string productID, int quantity) {
		// The requested quantity travels only in the event parameters; StartPurchase itself is
		// always passed 1.
		if (KongregateAPI.GetAPI() != null) {
			Dictionary<string, object> event_params = new Dictionary<string, object> ();
			event_params.Add ("quantity", quantity);

			Debug.LogWarning ("Start sale: " + quantity + " of " + productID);

			KongregateAPI.GetAPI ().Analytics.StartPurchase (productID, 1,  event_params);
		}
		else {
			Debug.LogWarning ("Kongregate API is not initialized. Could not start sale.");
		}
	}

	/// <summary>
	/// Reports a successful purchase and its currency changes to Kongregate, then records revenue
	/// in Amplitude for one unit of the product.
	/// </summary>
	public void FinishSaleSuccess(string transactionID, string productID, string type, int hc, int sc, int sc2) {
		if (KongregateAPI.GetAPI () != null) {
			Dictionary<string, object> event_params = new Dictionary<string, object> ();
			event_params.Add ("type", type);
			event_params.Add ("hard_currency_change", hc);
			event_params.Add ("soft_currency_change", sc);
			event_params.Add ("soft_currency_2_change", sc2);

			Debug.LogWarning ("Finish sale: " + transactionID);

			KongregateAPI.GetAPI ().Analytics.FinishPurchase ("SUCCESS", transactionID, event_params);
			trackAmplitudePurchase(productID, 1);
		}
		else {
			Debug.LogWarning ("Kongregate API is not initialized. Could not finish sale.");
		}
	}

	public void FinishSaleFailed(string transactionID) {
		if (KongregateAPI.GetAPI () != null) {
			Dictionary<string, object> event_params = new Dictionary<string, object> ();

			Debug.LogWarning ("Finish sale: " + transactionID);

			KongregateAPI.GetAPI ().Analytics.FinishPurchase ("FAIL", transactionID, event_params);
		}
		else {
			Debug.LogWarning ("Kongregate API is not initialized. Could not finish sale.");
		}
	}
	
	// Send Finish Sales
	public void FinishSaleWithResponse(bool success, VerifyPurchaseResponse response) {
		// Only successful verifications are reported; with success false and the API present,
		// nothing is sent or logged.
		if (KongregateAPI.GetAPI () != null) {
			if (success) {
				Dictionary<string, object> event_params = new Dictionary<string, object> ();
				event_params.Add ("type", response.purchase_type);
				event_params.Add ("hard_currency_change", response.hc);
				event_params.Add ("soft_currency_change", response.sc);
				event_params.Add ("soft_currency_2_change", response.sc2);
				
				Debug.LogWarning ("Finish sale: success=" + success + " product=" + response.product_id);

				string status = success ? "SUCCESS" : "FAIL";

				// The transaction id argument is null; the product id from the response identifies
				// the purchase.
				KongregateAPI.GetAPI ().Analytics.FinishPurchaseWithProductId (status, response.product_id, null, event_params);
				trackAmplitudePurchase(response.product_id, 1);
			}
		}
		else {
			Debug.LogWarning ("Kongregate API is not initialized. Could not finish sale.");
		}
	}

	// ------------------------
	// Private methods:
	// ------------------------
	protected void KAPI_SendEvent(string event_name, string key = "", string val = "") {
		// Wraps the one key/value pair in a dictionary, so with the defaults the event still
		// carries one entry.
		KAPI_SendEvent(event_name, new Dictionary<string, object>{{ key, val }});
	}
	
	// Send an event to the Kong Analytics API:
	protected void KAPI_SendEvent(string event_name, Dictionary<string, object> event_params) {
		// Kongregate delivery depends on the API existing, but the Amplitude call at the end runs
		// in either case.
		if (KongregateAPI.GetAPI () != null) {
			KongregateAPI.GetAPI ().Analytics.AddEvent (event_name, event_params);
			
			Debug.Log ("Sent event " + event_name + " with " + event_params.Count + " params");
		} else {
			Debug.LogWarning ("Kongregate API is not initialized. Could not send event \""+event_name+"\"");
		}

		trackAmplitudeEvent(event_name, event_params);
	}
	
	protected void trackAmplitudeEvent(string event_name, Dictionary<string, object> event_params) {
		// Events are dropped when Amplitude is disabled in the player config or when the event
		// name is in its excluded list.
		if (!Managers.Player.ConfigData.AmplitudeEnabled) {
			return;
		}

		if (Managers.Player.ConfigData.AmplitudeExcludedEvents.Contains(event_name)) {
			return;
		}

		// Caller parameters must not share a key with CommonProperties, such as player_id, because
		// ToDictionary throws on a duplicate key.
		event_params = event_params.Concat(CommonProperties).ToDictionary(x => x.Key, x => x.Value);

		Debug.Log("Sending Event to Amplitude: " + event_name);
		Amplitude.Instance.logEvent(event_name, event_params);


	}

	protected void trackAmplitudePurchase(string productId, int quantity ) {
		if (!Managers.Player.ConfigData.AmplitudeEnabled) {
			return;
		}

		// Convert productId to dollar amount
		double purchaseAmount = saleAmountForSKU(productId);
		Debug.Log("Tracking Amplitude Rev: " + productId + " for $" + purchaseAmount.ToString());
		Amplitude.Instance.logRevenue(productId, quantity, purchaseAmount);
	}

	// Returns the number of dollars a particular product ID is worth for revenue purposes
	protected double saleAmountForSKU (string productID) {
		// Entry n-1 is the price of tier n.
		List<double> price_table = new List<double>() {
			0.99, 1.99, 2.99, 3.99, 4.99, 5.99, 6.99, 7.99, 8.99, 9.99,
			10.99, 11.99, 12.99, 13.99, 14.99, 15.99, 16.99, 17.99, 18.99, 19.99,
			20.99, 21.99, 22.99, 23.99, 24.99, 25.99, 26.99, 27.99, 28.99, 29.99,
			30.99, 31.99, 32.99, 33.99, 34.99, 35.99, 36.99, 37.99, 38.99, 39.99,
			40.99, 41.99, 42.99, 43.99, 44.99, 45.99, 46.99, 47.99, 48.99, 49.99,
			54.99, 59.99, 64.99, 69.99, 74.99, 79.99, 84.99, 89.99, 94.99, 99.99,
			109.99, 119.99,
			124.99, 129.99, 139.99, 149.99, 159.99, 169.99, 174.99, 179.99, 189.99, 199.99,
			209.99, 219.99, 229.99, 239.99,
			249.99,
			299.99, 349.99, 399.99,
			449.99, 499.99, 599.99, 699.99, 799.99, 899.99, 999.99
		};

		// Only the text after the last dot is used. For "pack.t05" the segment "t05" loses its t
		// to give "05", parsed as 5, so price_table[4] = 4.99 is returned. A segment shorter than
		// three characters, an unparsable prefix, or a tier of 0 or above the table size gives
		// 0.0.
		string[] productParts = productID.Split(".".ToCharArray());
		double productAmount = 0.0;

		// Extract the key elements
		if(productParts.Length > 0 ) {
			productID = productParts[productParts.Length - 1];
			if(productID.Length >= 3) {
				int productIndex = 0;
				int.TryParse (productID.Substring(0, 3).Replace("t", string.Empty), out productIndex);

				// Subtract one for tier to array offset
				if(productIndex > 0 && productIndex <= price_table.Count) {
					productAmount = price_table[productIndex - 1];
				}
			}
		}

		return productAmount;
	}

	/// <summary>
	/// Sends a Sale event whose single parameter has the amount as its key and the currency code as
	/// its value.
	/// </summary>
	public void SendPaymentEvent(string purchase_amount, string currency_code = "USD") {
		string event_name = "Sale";
		KAPI_SendEvent(event_name, purchase_amount, currency_code);
	}

	public void SendBasicEvent(string event_name, Dictionary<string,object> args) {
		KAPI_SendEvent (event_name, args);
	}

	public void SendKongAPIStat(string statName, int statValue) {
		KongregateAPI api = KongregateAPI.GetAPI();
		// Submits only when the API reports ready.
		if(api.IsReady()) {
			api.Stats.Submit(statName, statValue);
		}
	}

	public void SendKongAPIStats(List<KeyValuePair<string, int>> stats) {
		KongregateAPI api = KongregateAPI.GetAPI();
		if(api.IsReady()) {
			foreach(var stat in stats) {
				api.Stats.Submit (stat.Key, stat.Value);
			}
		}
	}

	/// <summary>
	/// The PlayerPrefs key is per token, so each token goes out at most once per PlayerPrefs store,
	/// and only to Kongregate, not Amplitude.
	/// </summary>
	public void SendAdjustEvent(string adjustToken) {
		// Only send each event once
		if(PlayerPrefs.GetInt("AdjustToken." + adjustToken, 0) > 0) { return; }

		KongregateAPI.GetAPI().Analytics.AddEvent(adjustToken, new Dictionary<string, object> ());

		// The flag is set only after AddEvent returns, so if AddEvent throws, the token stays
		// unsent and can be sent on a later call.
		PlayerPrefs.SetInt("AdjustToken." + adjustToken, 1);
	}

}
