/*
 * Wraps every game-server operation as a Unity coroutine (IEnumerator) that the caller must start,
 * for example with StartCoroutine, before any request is sent. Almost every public method builds a
 * Hashtable of named arguments and hands it, with an API name and a typed callback, to the generic
 * callAPI. callAPI signs the arguments with AddMessageHash, sends them through the shared
 * SynapseServer, and polls the request frame by frame, broadcasting slow-network notices. It then
 * checks the reply with IsResponseValid, dispatches the parsed JSON to AbstractManagers, and
 * builds the typed response for the callback. The two LogEvent overloads bypass callAPI: they send
 * unsigned requests and never parse the reply.
 */
using DorvaDex;
using DorvaDex.Data;
using static DorvaDex.SLog;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;


public class TyrantMobileService
{
    /// <summary>
    /// Created in both constructors, so it is never null. Every request in this class goes through
    /// it, including the unsigned LogEvent calls.
    /// </summary>
    SynapseServer _server;
    /// <summary>
    /// Stored from the constructor. No member in this class reads it again.
    /// </summary>
    string _serverUrl;
    /// <summary>
    /// Stays null after the url-only constructor until SetCredentials is called. The message
    /// signature does not read this field; it uses Managers.Authentication.UserID.
    /// </summary>
    string _userID;
    string _password;

    /// <summary>
    /// Leaves the server without credentials. Call SetCredentials before any request that needs
    /// them.
    /// </summary>
    public TyrantMobileService(string url)
    {
        _serverUrl = url;
        _server = new SynapseServer(url);
    }

    /// <summary>
    /// Same as the url-only constructor, then passes the credentials on through SetCredentials, so
    /// the server and the local fields match from the start.
    /// </summary>
    public TyrantMobileService(string url, string userID, string password)
    {
        _serverUrl = url;
        _server = new SynapseServer(url);

        SetCredentials(userID, password);
    }

    /// <summary>
    /// Updates the server first and then the local copies, so a later call replaces both. Requests
    /// that are already running keep whatever the server itself does with the change.
    /// </summary>
    public void SetCredentials(string userID, string password)
    {
        _server.SetCredentials(userID, password);
        _userID = userID;
        _password = password;
    }
    
    /// <summary>
    /// Checks two things in order: a transport error wins over an empty body. A failed request logs
    /// its url and broadcasts CONNECTION_WWW_ERROR with the error text. A body that is null or
    /// empty broadcasts CONNECTION_BAD_RESPONSE. Only when both checks pass does it return true,
    /// and both callAPI and LogEvent stop quietly on false.
    /// </summary>
    private bool IsResponseValid(WWW www)
    {
        // Basic network result checks.
        if (www.error != null)
        {
            _Log<SLog.Network>.Error("Error loading " + www.url);
            Messenger<string>.Broadcast("CONNECTION_WWW_ERROR", www.error);
            return false;
        }
        else if (String.IsNullOrEmpty(www.text))
        {
            Messenger<string>.Broadcast("CONNECTION_BAD_RESPONSE", www.text);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Produces the lowercase hexadecimal MD5 of the UTF-8 bytes of the input. MD5 always yields 16
    /// bytes, and each byte becomes exactly two characters, so the result is always 32 characters
    /// long.
    /// </summary>
    public static string getHash(string strToEncrypt)
    {
        UTF8Encoding ue = new UTF8Encoding();
        byte[] bytes = ue.GetBytes(strToEncrypt);

        // hash bytes
        MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
        byte[] hashBytes = md5.ComputeHash(bytes);

        // Convert the hash bytes to a string (base 16)
        string hashString = string.Empty;

        for (int i = 0; i < hashBytes.Length; i++)
        {
            // Convert.ToString with base 16 drops leading zeros, so a byte of 10 becomes "a".
            // PadLeft turns it into "0a", keeping every byte at two characters so the digest has a
            // fixed width.
            hashString += Convert.ToString(hashBytes[i], 16).PadLeft(2, '0');
        }

        // The string is already 32 characters here, so this padding leaves it unchanged.
        return hashString.PadLeft(32, '0');
    }

	/// <summary>
	/// Because this is an iterator, nothing below runs until the coroutine is started, and args is
	/// signed at that point rather than when the wrapper method was called. T must have a public
	/// constructor that takes a single JSONObject. Otherwise Activator throws once a valid reply
	/// arrives, after the global dispatch has already run.
	/// </summary>
	public IEnumerator callAPI<T>(string apiName, Hashtable args, Action<T> callback) where T : GameServiceResponse
	{
		if(args == null)
		{
			// A null args (as passed by UpdateGame, GetBoostLevel and others) is replaced here,
			// because AddMessageHash needs a table to write into.
			args = new Hashtable();
		}

        // Mutates the caller's table by adding client_time when it is absent, and always adding
        // msgsig. Passing the same Hashtable to a second callAPI makes Hashtable.Add throw on the
        // existing msgsig key.
        AddMessageHash(apiName, args);

        // The third argument is passed as true for every request in this class.
        WWW www = _server.CallAPI(apiName,args, true);
        float startTime = Time.time;
        bool slow = false;
        // Polls once per frame until the request finishes or reports an error. An error ends the
        // wait early, and IsResponseValid then rejects the reply.
        while(!www.isDone && String.IsNullOrEmpty(www.error))
        {
            // Fires at most once per request, and only when a positive SlowNetworkTime is
            // configured. For example, with SlowNetworkTime 5 and a reply that takes 7 seconds,
            // NETWORK_SLOW is broadcast on the first frame after 5 seconds of waiting. With no
            // player or config loaded, no slow notice is ever sent.
            if (Managers.Player != null && Managers.Player.ConfigData != null && Managers.Player.ConfigData.SlowNetworkTime > 0 && !slow &&
                Time.time - startTime > Managers.Player.ConfigData.SlowNetworkTime)
            {
                slow = true;
                Messenger.Broadcast("NETWORK_SLOW");
            }

            yield return null;
        }

        // NETWORK_NORMAL is sent only to pair with an earlier NETWORK_SLOW, and it is sent even if
        // the reply then turns out to be invalid.
        if (slow)
            Messenger.Broadcast("NETWORK_NORMAL");
        
        // On a failed or empty reply the coroutine ends without calling the callback. Callers
        // waiting on the callback therefore get no signal beyond the broadcast messages from
        // IsResponseValid.
        if (!IsResponseValid(www))
            yield break;
        
		// Every valid reply is parsed and handed to AbstractManagers.DispatchAPIResponse before
		// the callback sees it. This holds even when the callback is null, so global state is
		// updated for fire-and-forget calls too.
		JSONObject json = new JSONObject(www.text,false);

		AbstractManagers.DispatchAPIResponse(json);
		
		if(callback != null)
		{
            // Creation via activator is expensive.
            T tr = (T)Activator.CreateInstance(typeof(T), new object[] { json });
            // A reply the server marks as failed is not filtered out. When it carries a non-empty
            // message, that message is shown as a popup. In every case it is logged as a warning,
            // and the callback still receives the response and must check Result itself.
            if (tr.Response.Result == false)
            {
                if (tr.Response.ResultMessage != string.Empty)
				{
					Managers.Popup.Message(tr.Response.ResultMessage);
				}

                Debug.LogWarning(tr.Response.ResultMessage);
            }

            callback(tr);
		}
		
		yield break;
	}

    /// <summary>
    /// Convenience form that uses the base APIResponse type. With the default null callback no
    /// response object is constructed, and only the global dispatch happens.
    /// </summary>
    public IEnumerator callAPI(string apiName, Hashtable args, Action<APIResponse> callback = null)
    {
        return callAPI<APIResponse>(apiName, args, callback);
    }

    /// <summary>
    /// Signs a request by hashing the user ID, the client time in seconds, the API name and the
    /// "MESSAGE_SIGNATURE_SALT" literal, concatenated in that order. A client_time already in args
    /// is reused, so an ad signature and a message signature on the same request share one
    /// timestamp. Such a value must be boxed as a long, or the cast throws.
    /// </summary>
    public void AddMessageHash(string message, Hashtable args)
    {
        long time;

        if (args.ContainsKey("client_time"))
        {
            time = (long)args["client_time"];
        }
        else
        {
            time = AbstractManagers.GameTime.seconds;
            // Adds the current game time so the server receives the exact timestamp that went into
            // the hash.
            args.Add("client_time", time);
        }

        args.Add("msgsig", getHash(Managers.Authentication.UserID + time.ToString() + message + "MESSAGE_SIGNATURE_SALT"));
    }

	/// <summary>
	/// Unlike callAPI, this method and the wrappers after it are not iterators. Their argument
	/// tables are built when the method is called, and the request is only sent once the returned
	/// coroutine runs.
	/// </summary>
	public IEnumerator InitGame(Action<InitResponse> callback)
	{
        Hashtable args = new Hashtable();

        return callAPI<InitResponse>("init", args, callback);
	}

	public IEnumerator UpdateGame(Action<InitResponse> callback)
	{
		// Passes null arguments, and callAPI replaces them with an empty table before signing.
		return callAPI<InitResponse>("update",null,callback);
	}

	/// <summary>
	/// The flag name and its integer value are sent as separate keys, "flag" and "value".
	/// </summary>
	public IEnumerator SetUserFlag(string flag, int value, Action<SetUserFlagResponse> callback)
	{
		Hashtable args = new Hashtable();
		
		args.Add("flag",flag);
		args.Add("value",value);

		return callAPI<SetUserFlagResponse>("setUserFlag",args,callback);
    }

    public IEnumerator SetUserName(string name, Action<SetUserNameResponse> callback)
    {
        Hashtable args = new Hashtable();

        args.Add("name", name);

        return callAPI<SetUserNameResponse>("setUserName", args, callback);
    }

    public IEnumerator SetUserAge(int age, Action<SetUserAgeResponse> callback)
    {
        Hashtable args = new Hashtable();

        args.Add("age", age);

        // The API name here is "setAge", which differs from the method name.
        return callAPI<SetUserAgeResponse>("setAge", args, callback);
    }

    public IEnumerator SetTutorialPackSelected(int packID, Action<SetTutorialPackResponse> callback)
    {
        Hashtable args = new Hashtable();

        args.Add("pack_id", packID);

        // Sends the chosen pack to the "selectStarterPack" API.
        return callAPI<SetTutorialPackResponse>("selectStarterPack", args, callback);
    }

    public IEnumerator SkipTutorial(Action<SkipTutorialResponse> callback)
    {
        Hashtable args = new Hashtable();

        return callAPI<SkipTutorialResponse>("skipTutorial", args, callback);
    }

    /// <summary>
    /// Adds client_time and an "adsig" hash of the user ID, the time and the "AD_SIGNATURE_SALT"
    /// literal. It must run on a table that has no client_time yet, or Hashtable.Add throws.
    /// callAPI later finds this client_time and reuses it for msgsig, so both signatures use one
    /// timestamp.
    /// </summary>
    public void AddAdHash(Hashtable args)
    {
        long time = AbstractManagers.GameTime.seconds;
        args.Add("client_time", time);
        args.Add("adsig", getHash(Managers.Authentication.UserID + time.ToString() + "AD_SIGNATURE_SALT"));
    }

    /// <summary>
    /// The ad signature is computed when this method is called, while msgsig is added only when the
    /// coroutine starts. Both still use the client_time set here.
    /// </summary>
    public IEnumerator RecordAdBoost(Action<RecordAdBoostResponse> callback)
    {
        Hashtable args = new Hashtable();
        AddAdHash(args);

        return callAPI<RecordAdBoostResponse>("recordAdBoost", args, callback);
    }

    public IEnumerator GetBoostLevel(Action<GetBoostLevelResponse> callback)
    {
        return callAPI<GetBoostLevelResponse>("getBoostLevel", null, callback);
    }

    /// <summary>
    /// Device model and OS version are read from SystemInfo when this method is called. Kongregate
    /// analytics properties are attached only for a ready, non-guest Kongregate session.
    /// </summary>
    public IEnumerator GetUserAccount(Action<GetUserAccountResponse> callback)
    {
        Hashtable args = new Hashtable();
        args.Add("device_type", SystemInfo.deviceModel);
        args.Add("os_version", SystemInfo.operatingSystem);

        KongregateAPI kongAPI = KongregateAPI.GetAPI();
        try
        {
            if (kongAPI != null && kongAPI.IsReady() && !kongAPI.Services.IsGuest())
            {
                args.Add("kong_vars", kongAPI.Analytics.GetAutoPropertiesJSON());
            }

        }
        catch (Exception ex)
        {
            // Any exception from the Kongregate checks is turned into a "kong_error" argument, so
            // the account request is still sent with a description of the failure.
            string msg = string.Format("KongSDK failure ({2}) Services = {0}, Analytics = {1}", kongAPI.Services, kongAPI.Analytics, ex.Message);
            args.Add("kong_error", msg);
            // Reports the failure through MilaNex.Assert with a false condition. The request then
            // goes ahead.
            MilaNex.Assert(false, msg);
        }

        return callAPI<GetUserAccountResponse>("getUserAccount", args, callback);
    }

    /// <summary>
    /// The given ID is sent as "target_user_id", so this can fetch another player's profile.
    /// </summary>
    public IEnumerator GetUserProfile(int UserID, Action<GetUserProfileResponse> callback)
    {
		Hashtable args = new Hashtable();
		args.Add("target_user_id", UserID);

        return callAPI<GetUserProfileResponse>("getUserProfile", args, callback);
    }

    public IEnumerator GetVersionNumber(Action<GetVersionResponse> callback)
    {
        return callAPI<GetVersionResponse>("getVersionNumber", null, callback);
    }

	public IEnumerator GetUserData(Action<APIResponse> callback)
	{
		return callAPI<APIResponse>("getUserData", null, callback);
	}

    /// <summary>
    /// Unlike the other calls, this is a coroutine body of its own. It skips AddMessageHash, so it
    /// sends no client_time or msgsig, and it never parses or dispatches the reply. The arguments
    /// are built only when the coroutine starts.
    /// </summary>
    public IEnumerator LogEvent(string eventName, string subcat, string item_id)
    {
        Hashtable args = new Hashtable();
        args.Add("category", eventName);
		args.Add("sub_category", subcat);
		args.Add("item_id", item_id);

        WWW www = _server.CallAPI("recordEvent", args, true);
        // Yielding the WWW makes Unity resume this coroutine after the request completes. No
        // slow-network notices are sent here.
        yield return www;

		// The result of the check is not used beyond ending the coroutine. Its effect is the
		// logging and broadcasting done inside IsResponseValid.
		if (!IsResponseValid(www))
			yield break;
    }

    /// <summary>
    /// Adds "category" to the caller's own table, so args must not be null and must not already
    /// contain "category", or Add throws. This request is also unsigned.
    /// </summary>
    public IEnumerator LogEvent(string eventName, Hashtable args)
    {
        args.Add("category", eventName);

        WWW www = _server.CallAPI("recordEvent", args, true);
        yield return www;

        if (!IsResponseValid(www))
            yield break;
    }

    /// <summary>
    /// The performance data is sent as its JSON text. There is no callback, so the reply only
    /// reaches the global dispatch.
    /// </summary>
    public IEnumerator RecordPerformanceData(JSONObject performanceData)
    {
        Hashtable args = new Hashtable();
        args.Add("performance_data", performanceData.ToString());

        return callAPI("recordPerformanceData", args, null);
    }

    public IEnumerator StartMission(int missionID, Action<StartMissionResponse> callback)
	{
		Hashtable args = new Hashtable();
		args.Add("mission_id",missionID);

		return callAPI<StartMissionResponse>("startMission", args, callback);
    }

    /// <summary>
    /// Reuses the "startMission" API. The extra auto_battle flag of 1 is the only difference from
    /// StartMission, and the reply is read as an AutoBattleResponse.
    /// </summary>
    public IEnumerator AutoBattleMission(int missionId, Action<AutoBattleResponse> callback)
    {
        Hashtable args = new Hashtable();
        args.Add("mission_id", missionId);
        args.Add("auto_battle", 1);

        return callAPI<AutoBattleResponse>("startMission", args, callback);
    }

    /// <summary>
    /// There are no arguments beyond the signature, and the reply is typed like a card play.
    /// </summary>
    public IEnumerator ForfeitBattle(Action<PlayCardResponse> callback)
    {
        Hashtable args = new Hashtable();

        return callAPI<PlayCardResponse>("forfeitBattle", args, callback);
    }

    /// <summary>
    /// A second card is sent only when its UID is positive. Passing 0 or a negative value plays a
    /// single card.
    /// </summary>
    public IEnumerator PlayCard(int hostID, long battleID, int cardUID, int cardUID2, Action<PlayCardResponse> callback)
    {
        Hashtable args = new Hashtable();
        args.Add("host_id", hostID);
        args.Add("battle_id", battleID);
        args.Add("card_uid", cardUID);
        if (cardUID2 > 0)
            args.Add("card_uid2", cardUID2);

        return callAPI<PlayCardResponse>("playCard", args, callback);
	}

	/// <summary>
	/// Builds the same arguments as PlayCard but targets the "playBattlefieldCard" API.
	/// </summary>
	public IEnumerator PlayCard_BattlefieldCombos(int hostID, long battleID, int cardUID, int cardUID2, Action<PlayCardResponse> callback)
	{
		Hashtable args = new Hashtable();
		args.Add("host_id", hostID);
		args.Add("battle_id", battleID);
		args.Add("card_uid", cardUID);
		if (cardUID2 > 0)
			args.Add("card_uid2", cardUID2);
		
		return callAPI<PlayCardResponse>("playBattlefieldCard", args, callback);
	}

	/// <summary>
	/// Uses the same "playCard" API with skip set to true and no card UIDs.
	/// </summary>
	public IEnumerator SkipPlayCard(int hostID, long battleID, Action<PlayCardResponse> callback)
	{
		Hashtable args = new Hashtable();
		args.Add("host_id", hostID);
		args.Add("battle_id", battleID);
        args.Add("skip", true);

		return callAPI<PlayCardResponse>("playCard", args, callback);
    }

    public IEnumerator GetUserUnits()
    {
        Hashtable args = new Hashtable();

        // Binds to the non-generic overload with no callback, so the reply only reaches
        // AbstractManagers.
        return callAPI("getUserUnits", args);
    }

    public IEnumerator GetAutoDeck(Action<AutoDeckResponse> callback)
    {
        Hashtable args = new Hashtable();

        return callAPI<AutoDeckResponse>("getAutoDeck", args, callback);
    }

    public IEnumerator GetDiscoveredCards(Action<DiscoveredCardsResponse> callback)
    {
        Hashtable args = new Hashtable();

        return callAPI<DiscoveredCardsResponse>("getDiscoveredCards", args, callback);
    }

    /// <summary>
    /// Joins the card IDs into a bracketed, comma-separated string, in list order. For example,
    /// cards 12, 7 and 30 become "[12,7,30]", and an empty list becomes "[]". A null list throws at
    /// the foreach.
    /// </summary>
    public IEnumerator SetDeckCards(int deckID, int commanderIndex, List<int> cards, Action<SetDeckResponse> callback)
    {
        Hashtable args = new Hashtable();
        args.Add("deck_id", deckID);
        args.Add("commander_index", commanderIndex);

        string cardString = String.Empty;
        foreach (int id in cards)
        {
            // A separator is added only once the string is non-empty, which keeps a leading comma
            // out of the result.
            cardString += cardString == string.Empty ? string.Empty : ",";
            cardString += id;
        }
        cardString = "[" + cardString + "]";

        args.Add("units", cardString);

        return callAPI<SetDeckResponse>("setDeckUnits", args, callback);
    }

    public IEnumerator SetDeckName(int deckID, string deckName, Action<SetDeckResponse> callback)
    {
        Hashtable args = new Hashtable();
        args.Add("deck_id", deckID);
        args.Add("name", deckName);

        return callAPI<SetDeckResponse>("setDeckName", args, callback);
    }

    public IEnumerator SetDeckCommander(int deckID, int commanderID, Action<SetDeckResponse> callback)
    {
        Hashtable args = new Hashtable();
        args.Add("deck_id", deckID);
        args.Add("commander_id", commanderID);

        return callAPI<SetDeckResponse>("setDeckCommander", args, callback);
    }

    public IEnumerator SetAutoDeck(int deckID, bool autoDeck, Action<SetDeckResponse> callback)
    {
        Hashtable args = new Hashtable();
        args.Add("deck_id", deckID);
        // The boolean is sent as 1 or 0 rather than true or false.
        args.Add("value", autoDeck ? 1 : 0);

        return callAPI<SetDeckResponse>("setAutoDeck", args, callback);
    }

    public IEnumerator SetActiveDeck(int deckID, Action<SetDeckResponse> callback)
    {
        Hashtable args = new Hashtable();
        args.Add("deck_id", deckID);

        return callAPI<SetDeckResponse>("setActiveDeck", args, callback);
    }

    public IEnumerator SetDeckType(int deckID, int deckType, Action<SetDeckResponse> callback)
    {
        Hashtable args = new Hashtable();
        args.Add("deck_id", deckID);
        args.Add("deck_type", deckType);

        return callAPI<SetDeckResponse>("setDeckType", args, callback);
    }

    public IEnumerator AddDeck(Action<SetDeckResponse> callback)
    {
        Hashtable args = new Hashtable();

        // Sent to the "enableAdditionalDeck" API.
        return callAPI<SetDeckResponse>("enableAdditionalDeck", args, callback);
    }

    /// <summary>
    /// The UnitIndex object is placed in the table as is. How it is encoded is up to
    /// SynapseServer.CallAPI.
    /// </summary>
    public IEnumerator UpgradeCard(UnitIndex unitIndex, int targetLevel, Action<UpgradeCardResponse> callback)
    {
        Hashtable args = new Hashtable();
        args.Add("unit_index", unitIndex);
        args.Add("target_level", targetLevel);

        return callAPI<UpgradeCardResponse>("upgradeUnit", args, callback);
    }

    /// <summary>
    /// This overload takes a plain int index and sends no target level.
    /// </summary>
    public IEnumerator UpgradeCard(int unitIndex, Action<UpgradeCardResponse> callback)
    {
        Hashtable args = new Hashtable();
        args.Add("unit_index", unitIndex);

        return callAPI<UpgradeCardResponse>("upgradeUnit", args, callback);
    }

    public IEnumerator InstantUpgradeCard(UnitIndex unitIndex, int targetLevel, Action<UpgradeCardResponse> callback)
    {
        Hashtable args = new Hashtable();
        args.Add("unit_index", unitIndex);
        args.Add("target_level", targetLevel);

        return callAPI<UpgradeCardResponse>("buyUpgradeUnitWithCoins", args, callback);
    }

    public IEnumerator InstantUpgradeCard(UnitIndex unitIndex, Action<UpgradeCardResponse> callback)
    {
        Hashtable args = new Hashtable();
        args.Add("unit_index", unitIndex);

        return callAPI<UpgradeCardResponse>("buyUpgradeUnitWithCoins", args, callback);
    }

    public IEnumerator SalvageCard(UnitIndex unitIndex, Action<SalvageCardResponse> callback)
    {
        Hashtable args = new Hashtable();
        args.Add("unit_index", unitIndex);

        return callAPI<SalvageCardResponse>("salvageUnit", args, callback);
    }

    public IEnumerator SalvageCards(UnitIndex[] unitIndices, Action<SalvageCardResponse> callback)
    {
        Hashtable args = new Hashtable();
        // Serializes the whole array to a JSON string with Newtonsoft.Json and sends it under the
        // single key "units".
        string serializedString = Newtonsoft.Json.JsonConvert.SerializeObject(unitIndices);
        args.Add("units", serializedString);

        return callAPI<SalvageCardResponse>("salvageUnitList", args, callback);
    }

    public IEnumerator FuseCard(int fusionId, UnitIndex unitIndex1, UnitIndex unitIndex2, Action<FuseCardResponse> callback)
    {
        Hashtable args = new Hashtable();
        args.Add("fusion_id", fusionId);
        // Builds the component list by string concatenation, so each UnitIndex contributes its
        // ToString text between the brackets.
        args.Add("components", "[" + unitIndex1 + "," + unitIndex2 + "]");

        return callAPI<FuseCardResponse>("startFusion", args, callback);
    }

    public IEnumerator CraftMythicCard(int cardID, Action<CraftMythicResponse> callback)
    {
        Hashtable args = new Hashtable();
        args.Add("card_id", cardID);

        return callAPI<CraftMythicResponse>("craftMythicCard", args, callback);
    }

    public IEnumerator ResearchCombo(int card1Id, int card2Id, int slotIndex, Action<ResearchComboResponse> callback)
    {
        Hashtable args = new Hashtable();
        args.Add("card1", card1Id);
        args.Add("card2", card2Id);
        args.Add("slot_index", slotIndex);

        return callAPI<ResearchComboResponse>("researchCombo", args, callback);
    }

    /// <summary>
    /// Takes the same arguments as ResearchCombo but calls "buyResearch", and the reply is read as
    /// a completed research.
    /// </summary>
    public IEnumerator InstantResearchCombo(int card1Id, int card2Id, int slotIndex, Action<CompleteResearchResponse> callback)
    {
        Hashtable args = new Hashtable();
        args.Add("card1", card1Id);
        args.Add("card2", card2Id);
        args.Add("slot_index", slotIndex);

        return callAPI<CompleteResearchResponse>("buyResearch", args, callback);
    }

    public IEnumerator CompleteResearch(int taskIndex, Action<CompleteResearchResponse> callback)
    {
        Hashtable args = new Hashtable();
        args.Add("task_index", taskIndex);

        return callAPI<CompleteResearchResponse>("completeResearch", args, callback);
    }

    public IEnumerator TutorialRushResearch(int taskIndex, Action<RushComboResearchResponse> callback)
    {
        Hashtable args = new Hashtable();
        args.Add("task_index", taskIndex);

        return callAPI<RushComboResearchResponse>("tutorialRushComboResearch", args, callback);
    }

    public IEnumerator RushResearch(int taskIndex, Action<RushComboResearchResponse> callback)
    {
		Hashtable args = new Hashtable();
		args.Add("task_index", taskIndex);

		return callAPI<RushComboResearchResponse>("speedUpResearch", args, callback);
    }

	public IEnumerator AdRushResearch(int taskIndex, Action<AdRushResearchResponse> callback)
	{
		Hashtable args = new Hashtable();
		args.Add("task_index", taskIndex);

		// Calls "triggerResearchAd" without an ad signature, unlike UseAdLockedResearchSlot.
		return callAPI<AdRushResearchResponse>("triggerResearchAd", args, callback);
	}

	/// <summary>
	/// The ad signature is added before callAPI signs the message, as AddAdHash requires.
	/// </summary>
	public IEnumerator UseAdLockedResearchSlot(Action<RecordAdBoostResponse> callback)
    {
		Hashtable args = new Hashtable();

        AddAdHash(args);

        return callAPI<RecordAdBoostResponse>("useAdLockedResearchSlot", args, callback);
    }

    public IEnumerator StartComboMastery(int cardId, Action<MasterComboResponse> callback)
    {
        Hashtable args = new Hashtable();
        // The card ID is sent under the key "combo_id".
        args.Add("combo_id", cardId);

        return callAPI<MasterComboResponse>("startComboMastery", args, callback);
    }

    public IEnumerator InstantComboMastery(int cardId, Action<UpdateComboMasteryResponse> callback)
    {
        Hashtable args = new Hashtable();
        args.Add("combo_id", cardId);

        return callAPI<UpdateComboMasteryResponse>("doInstantComboMastery", args, callback);
    }

    public IEnumerator UpdateComboMastery(Action<UpdateComboMasteryResponse> callback)
    {
        Hashtable args = new Hashtable();

        return callAPI<UpdateComboMasteryResponse>("updateComboMastery", args, callback);
    }

    public IEnumerator SpeedUpComboMastery(Action<SpeedUpComboMasteryResponse> callback)
    {
        Hashtable args = new Hashtable();

        return callAPI<SpeedUpComboMasteryResponse>("speedUpComboMastery", args, callback);
    }

    public IEnumerator UnlockCommander(int CardID, Action<UnlockCommanderResponse> callback)
    {
        Hashtable args = new Hashtable();
        args.Add("hero_id", CardID);

        // The commander card ID is sent as "hero_id" to the "buyHero" API.
        return callAPI<UnlockCommanderResponse>("buyHero", args, callback);
    }

    public IEnumerator TutorialGiveUpgradeCard(Action<TutorialGiveUpgradeCardResponse> callback)
    {
        Hashtable args = new Hashtable();

        return callAPI<TutorialGiveUpgradeCardResponse>("tutorialGiveUpgradeCard", args, callback);
    }

	public IEnumerator GetStoreData(Action<GetStoreDataResponse> callback)
	{
		Hashtable args = new Hashtable();

		return callAPI<GetStoreDataResponse>("getStoreData", args, callback);
	}

    public IEnumerator BuyStoreItem(int itemId, int expectedCost, bool isPremium, Action<BuyStoreItemResponse> callback)
    {
        Hashtable args = new Hashtable();
        args.Add("item_id", itemId);
        args.Add("expected_cost", expectedCost);
        // The cost type is encoded as 1 for premium currency and 2 otherwise. expected_cost is
        // passed through unchanged for the server to check.
        args.Add("cost_type", (isPremium ? 1 : 2));

        return callAPI<BuyStoreItemResponse>("buyStoreItem", args, callback);
    }

	/// <summary>
	/// The callback defaults to null, in which case only the global dispatch sees the reply.
	/// </summary>
	public IEnumerator RechargeEnergy(Action<BuyStoreItemResponse> callback = null)
	{
		Hashtable args = new Hashtable();

		return callAPI<BuyStoreItemResponse>("rechargeEnergy", args, callback);
	}

	public IEnumerator RechargeStamina(Action<BuyStoreItemResponse> callback = null)
	{
		Hashtable args = new Hashtable();
		
		return callAPI<BuyStoreItemResponse>("rechargeStamina", args, callback);
	}

	public IEnumerator BuyBoxDiscount(int itemId, int discountId, Action<BuyStoreItemResponse> callback)
    {
        Hashtable args = new Hashtable();
        args.Add("item_id", itemId);
        args.Add("discount_id", discountId);

        return callAPI<BuyStoreItemResponse>("buyBoxDiscount", args, callback);
    }

    public IEnumerator InitSteamPurchase(string package_id, string steam_id, string language, string currency, Action<InitSteamPurchaseResponse> callback)
    {
        Hashtable args = new Hashtable();

        args.Add("package_id", package_id);
        args.Add("steam_id", steam_id);
        args.Add("language", language);
        args.Add("currency", currency);

        return callAPI<InitSteamPurchaseResponse>("initSteamPurchase", args, callback);
    }

    /// <summary>
    /// receiptData must contain at least one comma. The part before the first comma is sent as
    /// receipt_data and the part after it as id_list, so "abc,1;2" sends "abc" and "1;2". Anything
    /// after a second comma is dropped, and with no comma the index [1] throws.
    /// </summary>
    public IEnumerator VerifyPurchaseKong(string platform, string receiptData, string authToken, Action<VerifyPurchaseResponse> callback)
    {
        string[] receiptParts = receiptData.Split(',');

        Hashtable args = new Hashtable();
        args.Add("platform", platform);
        args.Add("receipt_data", receiptParts[0]);
        args.Add("id_list", receiptParts[1]);
        args.Add("kong_auth_token", authToken);

        return callAPI<VerifyPurchaseResponse>("verifyPurchase", args, callback);
    }

    /// <summary>
    /// The plain receipt variant, sent to the same "verifyPurchase" API as the overloads that carry
    /// a signature or a token.
    /// </summary>
    public IEnumerator VerifyPurchase(string platform, string receiptData, Action<VerifyPurchaseResponse> callback)
    {
        Hashtable args = new Hashtable();
        args.Add("platform", platform);
        args.Add("receipt_data", receiptData);

        return callAPI<VerifyPurchaseResponse>("verifyPurchase", args, callback);
    }

    public IEnumerator VerifyPurchase(string platform, string receiptData, string signature, Action<VerifyPurchaseResponse> callback)
    {
        Hashtable args = new Hashtable();
        args.Add("platform", platform);
        args.Add("receipt_data", receiptData);
        args.Add("signature", signature);

        return callAPI<VerifyPurchaseResponse>("verifyPurchase", args, callback);
    }

    public IEnumerator TestPromoPurchase(Action<VerifyPurchaseResponse> callback)
    {
        Hashtable args = new Hashtable();

        return callAPI<VerifyPurchaseResponse>("testBuyPromoPack", args, callback);
    }
    
	public IEnumerator CompleteAchievement(int achievementId, Action<CompleteAchievementResponse> callback)
	{
		Hashtable args = new Hashtable();
		args.Add("achievement_id", achievementId);
		
		return callAPI<CompleteAchievementResponse>("completeAchievement", args, callback);
	}

	/// <summary>
	/// The arena maps onto the server's "hunting" APIs.
	/// </summary>
	public IEnumerator RefreshArenaOpponent(Action<RefreshArenaOpponentResponse> callback)
	{
		Hashtable args = new Hashtable();

		return callAPI<RefreshArenaOpponentResponse>("refreshHuntingTargets", args, callback);
    }

    public IEnumerator GetArenaOpponent(Action<GetArenaOpponentResponse> callback)
    {
        Hashtable args = new Hashtable();

        return callAPI<GetArenaOpponentResponse>("getHuntingTargets", args, callback);
    }

    public IEnumerator StartArenaBattle(int targetUserID, Action<StartArenaBattleResponse> callback)
    {
        Hashtable args = new Hashtable();
        args.Add("target_user_id", targetUserID);

        return callAPI<StartArenaBattleResponse>("startHuntingBattle", args, callback);
    }
    
    /// <summary>
    /// Reuses "startHuntingBattle" with auto_battle set to 1, and the reply is read as an
    /// AutoBattleResponse.
    /// </summary>
    public IEnumerator ArenaAutoBattle(int targetUserID, Action<AutoBattleResponse> callback)
    {
        Hashtable args = new Hashtable();
        args.Add("target_user_id", targetUserID);
        args.Add("auto_battle", 1);

        return callAPI<AutoBattleResponse>("startHuntingBattle", args, callback);
    }

    public IEnumerator StartPracticeBattle(int targetUserID, Action<StartArenaBattleResponse> callback)
    {
        Hashtable args = new Hashtable();
        args.Add("target_user_id", targetUserID);

        return callAPI<StartArenaBattleResponse>("startPracticeBattle", args, callback);
    }

    public IEnumerator GetArenaGlobalRankings(Action<GetRankingsResponse> callback)
    {
        Hashtable args = new Hashtable();

		// "pvpGlobal" selects the ranking list. No index is sent.
		args.Add("ranking_id", "pvpGlobal");
        
        return callAPI<GetRankingsResponse>("getRankings", args, callback);
    }

    public IEnumerator GetEventRankings(int EventID, Action<GetRankingsResponse> callback)
    {
        Hashtable args = new Hashtable();

        args.Add("ranking_id", "event");
        args.Add("ranking_index", EventID);

        return callAPI<GetRankingsResponse>("getRankings", args, callback);
    }

	public IEnumerator ClaimEventMilestoneRewards(int EventID, Action<ClaimEventRewardsResponse> callback)
	{
		Hashtable args = new Hashtable();

		args.Add("event_id", EventID);
		
		return callAPI<ClaimEventRewardsResponse>("claimMilestoneRewards", args, callback);
	}
	
	/// <summary>
	/// Uses the same API as ClaimEventMilestoneRewards, with an added "cycle" key.
	/// </summary>
	public IEnumerator ClaimCyclingEventMilestoneRewards(int EventID, int CycleID, Action<ClaimEventRewardsResponse> callback)
	{
		Hashtable args = new Hashtable();
		
		args.Add("event_id", EventID);
		args.Add("cycle", CycleID);
		
		return callAPI<ClaimEventRewardsResponse>("claimMilestoneRewards", args, callback);
	}

	public IEnumerator ClaimEventRewards(int EventID, Action<ClaimEventRewardsResponse> callback)
    {
        Hashtable args = new Hashtable();

        args.Add("event_id", EventID);
        
        return callAPI<ClaimEventRewardsResponse>("claimEventRewards", args, callback);
    }
    
    public IEnumerator ClaimCyclingEventRewards(int EventID, int CycleID, Action<ClaimEventRewardsResponse> callback)
    {
        Hashtable args = new Hashtable();
        
        args.Add("event_id", EventID);
		args.Add("cycle", CycleID);
        
        return callAPI<ClaimEventRewardsResponse>("claimEventRewards", args, callback);
    }

    public IEnumerator UseItem(int ItemID, int Quantity, Action<UseItemResponse> callback)
    {
        Hashtable args = new Hashtable();
        args.Add("item_id", ItemID);
        args.Add("number", Quantity);

        return callAPI<UseItemResponse>("useItem", args, callback);
    }


    public IEnumerator UseAdLockedItem(int ItemID, Action<UseItemResponse> callback)
    {
        Hashtable args = new Hashtable();
        args.Add("item_id", ItemID);

        // The item ID is added first. AddAdHash then adds client_time and adsig, and callAPI
        // reuses that time for msgsig.
        AddAdHash(args);

        return callAPI<UseItemResponse>("useAdLockedItem", args, callback);
    }

    public IEnumerator UseResearchSpeedUpItem(int item_id, int slot_index, Action<GameServiceResponse> callback)
    {
        Hashtable args = new Hashtable();
        args.Add("slot_index", slot_index);
        args.Add("item_id", item_id);

        return callAPI<GameServiceResponse>("useResearchSpeedUpItem", args, callback);
    }

    public IEnumerator UseComboMasterySpeedUpItem(int item_id, Action<GameServiceResponse> callback)
    {
        Hashtable args = new Hashtable();
        args.Add("item_id", item_id);

        return callAPI<GameServiceResponse>("useComboMasterySpeedUpItem", args, callback);
    }


    /// <summary>
    /// Both numbers are converted to strings before sending, unlike the integer arguments
    /// elsewhere.
    /// </summary>
    public IEnumerator ConfirmRewardChoice(int type, int choice, Action<RewardChoiceResponse> callback)
    {
        Hashtable args = new Hashtable();
        args.Add("type", type.ToString());
        args.Add("choice", choice.ToString());

        return callAPI<RewardChoiceResponse>("confirmUserChoice", args, callback);
    }
    
    public IEnumerator CreateGuild(string Name, Action<CreateGuildResponse> callback)
    {
        Hashtable args = new Hashtable();
        args.Add("guild_name", Name);

        return callAPI<CreateGuildResponse>("createGuild", args, callback);
    }

    public IEnumerator UpdateGuild(Action<UpdateGuildResponse> callback)
    {
        Hashtable args = new Hashtable();

        return callAPI<UpdateGuildResponse>("updateGuild", args, callback);
    }

    public IEnumerator JoinGuild(int GuildID, Action<JoinGuildResponse> callback)
    {
        Hashtable args = new Hashtable();
        // Guild IDs are sent under the key "faction_id".
        args.Add("faction_id", GuildID);

        return callAPI<JoinGuildResponse>("joinGuild", args, callback);
    }

    public IEnumerator LeaveGuild(Action<LeaveGuildResponse> callback)
    {
        Hashtable args = new Hashtable();

        return callAPI<LeaveGuildResponse>("leaveGuild", args, callback);
    }

    public IEnumerator SetGuildSettings(string Name, int RecruitmentStatus, int MinRating, string Message, int IconID, Action<SetGuildSettingsResponse> callback)
    {
        Hashtable args = new Hashtable();
        args.Add("name", Name);
        args.Add("recruitment_status", RecruitmentStatus);
        args.Add("min_rating", MinRating);
		args.Add("text", Message);
		args.Add("icon_id", IconID);

        return callAPI<SetGuildSettingsResponse>("setGuildSettings", args, callback);
    }

    public IEnumerator AssignGuildLeader(int UserID, Action<AssignGuildLeaderResponse> callback)
    {
        Hashtable args = new Hashtable();
        args.Add("target_user_id", UserID);

        return callAPI<AssignGuildLeaderResponse>("assignGuildLeader", args, callback);
    }

    public IEnumerator PromoteGuildMember(int UserID, Action<PromoteGuildMemberResponse> callback)
    {
        Hashtable args = new Hashtable();
        args.Add("target_user_id", UserID);

        return callAPI<PromoteGuildMemberResponse>("promoteMember", args, callback);
    }

    public IEnumerator DemoteGuildMember(int UserID, Action<DemoteGuildMemberResponse> callback)
    {
        Hashtable args = new Hashtable();
        args.Add("target_user_id", UserID);

        return callAPI<DemoteGuildMemberResponse>("demoteMember", args, callback);
    }

    public IEnumerator KickGuildMember(int UserID, Action<KickGuildMemberResponse> callback)
    {
        Hashtable args = new Hashtable();
        args.Add("target_user_id", UserID);

        return callAPI<KickGuildMemberResponse>("kickGuildMember", args, callback);
    }

    public IEnumerator SendGuildInvite(int UserID, Action<SendGuildInviteResponse> callback)
    {
        Hashtable args = new Hashtable();
        args.Add("target_user_id", UserID);

        return callAPI<SendGuildInviteResponse>("sendGuildInvite", args, callback);
    }

    public IEnumerator RevokeGuildInvite(int UserID, Action<RevokeGuildInviteResponse> callback)
    {
        Hashtable args = new Hashtable();
        args.Add("target_user_id", UserID);

        return callAPI<RevokeGuildInviteResponse>("revokeGuildInvite", args, callback);
    }

    public IEnumerator RevokeAllGuildInvites(Action<RevokeAllGuildInvitesResponse> callback)
    {
        Hashtable args = new Hashtable();

        return callAPI<RevokeAllGuildInvitesResponse>("revokeAllGuildInvites", args, callback);
    }

    public IEnumerator AcceptGuildInvite(int GuildID, Action<AcceptGuildInviteResponse> callback)
    {
        Hashtable args = new Hashtable();
        args.Add("faction_id", GuildID);

        return callAPI<AcceptGuildInviteResponse>("acceptGuildInvite", args, callback);
    }

    public IEnumerator RejectGuildInvite(int GuildID, Action<RejectGuildInviteResponse> callback)
    {
        Hashtable args = new Hashtable();
        args.Add("faction_id", GuildID);

        return callAPI<RejectGuildInviteResponse>("rejectGuildInvite", args, callback);
    }

    public IEnumerator GetGuildFeed(Action<GetGuildFeedResponse> callback)
    {
        Hashtable args = new Hashtable();

        return callAPI<GetGuildFeedResponse>("getGuildFeed", args, callback);
    }

    public IEnumerator GetRecruitingGuilds(Action<GetGuildsResponse> callback)
    {
        Hashtable args = new Hashtable();

        return callAPI<GetGuildsResponse>("getRecruitingGuilds", args, callback);
    }

    public IEnumerator SearchGuilds(string search, Action<GetGuildsResponse> callback)
    {
        Hashtable args = new Hashtable();
        args.Add("name", search);

        return callAPI<GetGuildsResponse>("searchGuildName", args, callback);
    }
    
    public IEnumerator GetTopGuilds(Action<GetGuildsResponse> callback)
    {
        Hashtable args = new Hashtable();
        
        return callAPI<GetGuildsResponse>("getTopGuilds", args, callback);
    }

    public IEnumerator GetNewCharacterToken(Action<GetNewCharacterTokenResponse> callback)
    {
        Hashtable args = new Hashtable();

        return callAPI<GetNewCharacterTokenResponse>("getNewCharacterToken", args, callback);
    }

    public IEnumerator GetGuildInfo(int GuildID, Action<GetGuildInfoResponse> callback)
    {
        Hashtable args = new Hashtable();
        args.Add("faction_id", GuildID);

        return callAPI<GetGuildInfoResponse>("getGuildInfo", args, callback);
    }

	public IEnumerator StartChallenge(int challengeID, int level, Action<StartChallengeResponse> callback)
	{
		Hashtable args = new Hashtable();
		args.Add("challenge_id", challengeID);

		// A level of 0 means no "level" key is sent at all.
		if(level != 0)
		{
			args.Add("level", level);
		}

		return callAPI<StartChallengeResponse>("startChallenge", args, callback);
    }

    public IEnumerator RefillChallengeEnergy(int ChallengeID, Action<BuyStoreItemResponse> callback = null)
    {
        Hashtable args = new Hashtable();
        args.Add("challenge_id", ChallengeID);

        return callAPI<BuyStoreItemResponse>("refillChallengeEnergy", args, callback);
    }

    public IEnumerator BuyChallengeReward(int itemId, Action<BuyStoreItemResponse> callback)
    {
        Hashtable args = new Hashtable();
        args.Add("challenge_reward_id", itemId);

        return callAPI<BuyStoreItemResponse>("buyChallengeReward", args, callback);
    }

    public IEnumerator GetGuildWarStatus(Action<GetGuildWarStatusResponse> callback)
    {
        Hashtable args = new Hashtable();

        return callAPI<GetGuildWarStatusResponse>("getGuildWarStatus", args, callback);
    }
    
    public IEnumerator FightGuildWar(Action<FightGuildWarResponse> callback)
    {
        Hashtable args = new Hashtable();

        return callAPI<FightGuildWarResponse>("fightGuildWar", args, callback);
    }

    public IEnumerator GetGuildWarRankingsForCurrentMatch(bool forOpponent, Action<GetRankingsResponse> callback)
    {
        Hashtable args = new Hashtable();

        args.Add("ranking_id", "event_guild_war");
        // The ranking index encodes the view: 0 is the player's own side and 1 the opponent.
        // GetGuildWarHistory uses 2 and GetGuildWarMatchRankings uses 3 on the same
        // "event_guild_war" list.
        args.Add("ranking_index", (forOpponent ? 1 : 0));

        return callAPI<GetRankingsResponse>("getRankings", args, callback);
    }

    public IEnumerator GetGuildWarHistory(Action<GetRankingsResponse> callback)
    {
        Hashtable args = new Hashtable();

        args.Add("ranking_id", "event_guild_war");
        args.Add("ranking_index", 2);

        return callAPI<GetRankingsResponse>("getRankings", args, callback);
    }

    public IEnumerator GetGuildWarMatchRankings(Action<GetRankingsResponse> callback)
    {
        Hashtable args = new Hashtable();

        args.Add("ranking_id", "event_guild_war");
        args.Add("ranking_index", 3);

        return callAPI<GetRankingsResponse>("getRankings", args, callback);
    }

    public IEnumerator GetGuildEventRankings(int EventID, Action<GetRankingsResponse> callback)
    {
        Hashtable args = new Hashtable();

        args.Add("ranking_id", "event_guild");
        args.Add("ranking_index", EventID);

        return callAPI<GetRankingsResponse>("getRankings", args, callback);
    }

	public IEnumerator GetMailMessages(Action<MailboxResponse> callback)
	{
		Hashtable args = new Hashtable();
		
		return callAPI<MailboxResponse>("getMailMessages", args, callback);
	}

	public IEnumerator MarkMessageRead(int mailID, int mailType, Action<MailboxResponse> callback)
	{
		Hashtable args = new Hashtable();
		
		args.Add("mail_id", mailID);
		args.Add("mail_type", mailType);
		
		return callAPI<MailboxResponse>("markMessageAsRead", args, callback);
	}

	public IEnumerator ClaimMessageRewards(int mailID, int mailType, Action<MailboxRewardsResponse> callback)
	{
		Hashtable args = new Hashtable();
		
		args.Add("mail_id", mailID);
		args.Add("mail_type", mailType);
		
		return callAPI<MailboxRewardsResponse>("claimMessageRewards", args, callback);
	}

	public IEnumerator DeleteMessage(int mailID, int mailType, Action<MailboxResponse> callback)
	{
		Hashtable args = new Hashtable();
		
		args.Add("mail_id", mailID);
		args.Add("mail_type", mailType);
		
		return callAPI<MailboxResponse>("deleteMessage", args, callback);
	}

	public IEnumerator JoinGuildSiege(Action<GameServiceResponse> callback)
	{
		Hashtable args = new Hashtable();
		return callAPI<GameServiceResponse>("joinGuildSiege", args, callback);
	}
	
	public IEnumerator GetGuildSiegeStatus(Action<GameServiceResponse> callback)
	{
		Hashtable args = new Hashtable();
		return callAPI<GameServiceResponse>("getGuildSiegeStatus", args, callback);
	}

	public IEnumerator SelectUserGuildSiegeLocation(int slotID, Action<GameServiceResponse> callback)
	{
		Hashtable args = new Hashtable();
		args.Add("slot_id", slotID);
		return callAPI<GameServiceResponse>("selectUserGuildSiegeLocation", args, callback);
	}

	/// <summary>
	/// Each list is joined separately into a bracketed string, using the same pattern as
	/// SetDeckCards. For example, slots 1 and 2 with locations 5 and 9 send "[1,2]" and "[5,9]".
	/// The code does not check that the two lists are the same length.
	/// </summary>
	public IEnumerator SelectGuildSiegeLocation(List<int> slotIDs, List<int> locationIDs, Action<GameServiceResponse> callback)
	{
		Hashtable args = new Hashtable();

		string cardString = String.Empty;
		foreach (int id in slotIDs)
		{
			cardString += cardString == string.Empty ? string.Empty : ",";
			cardString += id;
		}
		cardString = "[" + cardString + "]";
		
		args.Add("slot_id", cardString);

		// The builder variable is reset so that the location list does not inherit the slot list's
		// text.
		cardString = String.Empty;
		foreach (int id in locationIDs)
		{
			cardString += cardString == string.Empty ? string.Empty : ",";
			cardString += id;
		}
		cardString = "[" + cardString + "]";
		
		args.Add("location_id", cardString);

		return callAPI<GameServiceResponse>("selectGuildSiegeLocation", args, callback);
	}

	public IEnumerator SetGuildSiegeDefenseDeck(int deckID, Action<GameServiceResponse> callback)
	{
		Hashtable args = new Hashtable();
		args.Add("deck_id", deckID);
		return callAPI<GameServiceResponse>("setGuildSiegeDefenseDeck", args, callback);
	}
	
	public IEnumerator FightGuildSiege(int slotID, Action<GameServiceResponse> callback)
	{
		Hashtable args = new Hashtable();
		args.Add("slot_id", slotID);
		return callAPI<GameServiceResponse>("fightGuildSiege", args, callback);
	}
	
	public IEnumerator GetGuildSiegeHistory(Action<GameServiceResponse> callback)
	{
		Hashtable args = new Hashtable();
		return callAPI<GameServiceResponse>("getGuildSiegeHistory", args, callback);
	}

    public IEnumerator GetGuildSiegeRankingsForCurrentMatch(bool forOpponent, Action<GetRankingsResponse> callback)
    {
        Hashtable args = new Hashtable();

        args.Add("ranking_id", "event_guild_siege");
        // Uses the same 0/1 encoding as the guild war rankings, applied to the "event_guild_siege"
        // list. GetGuildSiegeRankings uses index 2.
        args.Add("ranking_index", (forOpponent ? 1 : 0));

        return callAPI<GetRankingsResponse>("getRankings", args, callback);
    }

    public IEnumerator GetGuildSiegeRankings(Action<GetRankingsResponse> callback)
    {
        Hashtable args = new Hashtable();

        args.Add("ranking_id", "event_guild_siege");
        args.Add("ranking_index", 2);

        return callAPI<GetRankingsResponse>("getRankings", args, callback);
    }

    public IEnumerator StartHeroTraining(int heroId, Action<GameServiceResponse> callback)
	{
		Hashtable args = new Hashtable();
		args.Add("hero_id", heroId);
		return callAPI<GameServiceResponse>("startHeroTraining", args, callback);
    }

    public IEnumerator RushHeroTraining(int taskId, Action<GameServiceResponse> callback)
    {
        Hashtable args = new Hashtable();
        args.Add("task_index", taskId);
        return callAPI<GameServiceResponse>("rushHeroTraining", args, callback);
    }

	/// <summary>
	/// Calls "triggerTrainingSpeedupAd" with a task index and no ad signature.
	/// </summary>
	public IEnumerator SpeedUpHeroTrainingAd(int taskIndex, Action<RecordAdBoostResponse> callback)
	{
		Hashtable args = new Hashtable();
		args.Add("task_index", taskIndex);
		return callAPI<RecordAdBoostResponse>("triggerTrainingSpeedupAd", args, callback);
	}

    public IEnumerator InstantHeroTraining(int heroId, Action<GameServiceResponse> callback)
    {
        Hashtable args = new Hashtable();
        args.Add("hero_id", heroId);
        return callAPI<GameServiceResponse>("instantHeroTraining", args, callback);
    }

    public IEnumerator CompleteHeroTraining(int taskId, Action<GameServiceResponse> callback)
    {
        Hashtable args = new Hashtable();
        args.Add("task_index", taskId);
        return callAPI<GameServiceResponse>("completeHeroTraining", args, callback);
    }

    public IEnumerator UpdateHeroTraining(Action<GameServiceResponse> callback)
    {
        Hashtable args = new Hashtable();

        return callAPI<GameServiceResponse>("updateHeroTraining", args, callback);
    }

    public IEnumerator GetHeroSquad(int userId, Action<HeroSquadResponse> callback)
    {
        Hashtable args = new Hashtable();
        args.Add("target_user_id", userId);

        return callAPI<HeroSquadResponse>("getHeroSquad", args, callback);
    }

    /// <summary>
    /// Joins the hero IDs, in order, into a bracketed, comma-separated string such as "[4,8]". An
    /// empty list sends "[]".
    /// </summary>
    public IEnumerator SetHeroSquad(List<int> heroIds, Action<GameServiceResponse> callback)
    {
        Hashtable args = new Hashtable();

        string cardString = string.Empty;
        foreach (int id in heroIds)
        {
            cardString += cardString == string.Empty ? string.Empty : ",";
            cardString += id;
        }
        cardString = "[" + cardString + "]";

        args.Add("heroes", cardString);

        return callAPI<GameServiceResponse>("setHeroSquad", args, callback);
    }
    
    public IEnumerator GetChallengeHeroSquadBonuses(int level, Action<ChallengeHeroSquadBonusesResponse> callback)
    {
        Hashtable args = new Hashtable();
        args.Add("challenge_level", level);

        return callAPI<ChallengeHeroSquadBonusesResponse>("getChallengeHeroSquadBonuses", args, callback);
    }

    public IEnumerator PullSlotMachine(Action<SlotMachinePullResponse> callback)
    {
        Hashtable args = new Hashtable();

        return callAPI<SlotMachinePullResponse>("slotMachinePull", args, callback);
    }

    /// <summary>
    /// Sends an empty table to the "recordSlotMachineData" API.
    /// </summary>
    public IEnumerator UpdateSlotMachineData(Action<GameServiceResponse> callback)
    {
        Hashtable args = new Hashtable();

        return callAPI<GameServiceResponse>("recordSlotMachineData", args, callback);
    }
}
