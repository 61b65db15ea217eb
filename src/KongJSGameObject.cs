/*
 * Bridges the game to the Kongregate JavaScript API on a web page. It does this by evaluating
 * script strings in the hosting page and receiving SendMessage calls back on this object. Init
 * defines the page-side SendUnityMessage helper and asks kongregateUnitySupport to call
 * OnKongregateJSAPILoaded. That call sets the static loaded flag and the user fields. Until then
 * every JS call is skipped, and the data requests answer with failures or empty results. Replies
 * from the page come back through the private On* methods, which raise the public C# events.
 */
using System;
using UnityEngine;

public class KongJSGameObject : MonoBehaviour
{
	/// <summary>
	/// This flag is static and is set only in OnKongregateJSAPILoaded. It gates every call into the
	/// page, and it survives a duplicate object being destroyed.
	/// </summary>
	protected static bool _jsAPILoaded = false;
	protected static KongJSGameObject _instance;
	
	public bool isGuest { get; private set;}
	public string username { get; private set;}
	public int userId { get; private set;}
	public string userToken { get; private set;}
	
	public event Action<string> purchaseSuccessEvent;
	public event Action<string> purchaseFailedEvent;
	public event Action<string> itemsUpdatedEvent;
	public event Action<string> userItemsUpdatedEvent;
	public event Action<bool> adsAvailableEvent;
	public event Action adOpenEvent;
	public event Action<bool> adCompletedEvent;
	
	public static KongJSGameObject Instance { get { return _instance; } }
	
	void Awake()
	{
		if (_instance == null)
		{
			_instance = this;
			DontDestroyOnLoad(gameObject);
		}
		else
		{
			UnityEngine.Debug.Log("Removing Duplicate Kong JS GO");
			Destroy(gameObject);
		}
		
		// This runs for duplicates too, just before they are destroyed. Every object starts as a
		// guest until user info arrives.
		isGuest = true;
	}
	
	void OnDestroy()
	{
	
	}
	
	#region interface methods
	
	public void ShowSignIn()
	{
		CallJSFunction("showSignInBox()");
	}
	
	public void ShowKredDialog(int option = 0)
	{
		// Guests get no dialog. Option 1 and option 2 pick the specific dialogs, and any other
		// value, including the default 0, opens the general one.
		if (!isGuest)
		{
			switch (option)
			{
			default:
				CallJSFunction("showKredDialog()");
				break;
			case 1:
				CallJSFunction("showKredOfferDialog()");
				break;
			case 2:
				CallJSFunction("showKredMobileDialog()");
				break;
			}
		}
	}
	
	public void PurchaseItem(string itemName)
	{
		if (!_jsAPILoaded)
		{
			OnPurchaseFail("Not initialized");
			return;
		}
		
		// Escapes backslashes first and then single quotes, so the name stays inside the quoted JS
		// argument. For example, "O'Neil" becomes O\'Neil, and null becomes an empty string.
		string safeItemName = (itemName ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
		CallJSFunction(string.Format("showPurchaseDialog('{0}')", safeItemName));
	}
	
	public void GetItemList()
	{
		if (!_jsAPILoaded)
		{
			OnItemList(string.Empty);
			return;
		}
		
		CallJSFunction("getItemList()");
	}
	
	public void GetUserItems()
	{
		if (!_jsAPILoaded)
		{
			OnUserItems(string.Empty);
			return;
		}
		
		CallJSFunction("getUserItems()");
	}
	
	public void InitAds()
	{
		if (!_jsAPILoaded)
		{
			return;
		}
		
		CallJSFunction("initializeIncentivizedAds()");
	}
	
	public void ShowAd()
	{
		if (!_jsAPILoaded)
		{
			return;
		}
		
		CallJSFunction("showIncentivizedAd()");
	}
	
	#endregion
	
	#region internal methods
	
	protected static void CallJSFunction(string functionCall)
	{
		// The flag is checked again in both overloads, so protected callers are also no-ops before
		// the API loads.
		if (!_jsAPILoaded) return;
		CallJSFunction(functionCall, null);
	}
	
	protected static void CallJSFunction(string functionCall, string callback)
	{
		if (!_jsAPILoaded) return;
		if (String.IsNullOrEmpty(callback))
		{
			Application.ExternalEval(functionCall);
		}
		else
		{
			// Evaluates the call as an expression and sends String(value) back to the method named
			// by callback on this object. It depends on SendUnityMessage, which the script in Init
			// defines.
			Application.ExternalEval(string.Format(@"
					var value = {0};
					SendUnityMessage('{1}', String(value));",
			functionCall,
			callback
			));
		}
	}
	
	/// <summary>
	/// This is the main JS bootstrap loading function.
	/// It defines a helper on the page that sends messages back to this game object
	/// and, when kongregateUnitySupport is available, asks it to initialize the API
	/// and report back to OnKongregateJSAPILoaded.
	/// </summary>
	private void Init()
	{
		// The object's name is put into the script, so the page can route SendMessage calls back
		// to this exact GameObject.
		UnityEngine.Debug.Log("Trying to Init JS Kongregate API");
		Application.ExternalEval(@"
			// Extern the JS Kongregate API

			// Utility function to send data back to Unity
			function SendUnityMessage(functionName, message) {
				console.log('SendUnityMessage: '+functionName+'('+message+')');
				kongregateUnitySupport.getUnityObject().SendMessage('" + gameObject.name + @"', functionName, message);
			}

			if(typeof(kongregateUnitySupport) != 'undefined') {
  				kongregateUnitySupport.initAPI('" + gameObject.name + @"', 'OnKongregateJSAPILoaded');
  			};
		");
	}
	
	private void OnKongregateJSAPILoaded(string userInfo)
	{
		UnityEngine.Debug.Log("OnKongregateJSAPILoaded: " + userInfo);
		
		_jsAPILoaded = true;
		
		// Expects three fields separated by '|': numeric id, username and token. For example,
		// "123|bob|abc" gives userId 123.
		string[] parms = userInfo.Split('|');
		int userId = int.Parse(parms[0]);
		string username = parms[1];
		string userToken = parms[2];
		
		// An id of 0 marks a guest. The stored fields keep their earlier values, and the sign-in
		// box is shown right away.
		if (userId == 0)
		{
			isGuest = true;
			ShowSignIn();
		}
		else
		{
			this.userId = userId;
			this.username = username;
			this.userToken = userToken;
			this.isGuest = false;
		}

		// Registers the page's onLogin function for the Kongregate 'login' event. This is done
		// after the user is set up whether or not the user is a guest.
		Application.ExternalEval("kongregate.services.addEventListener('login', onLogin)");
	}

	private void OnKongregateUserSignedIn(string userInfo)
	{
		UnityEngine.Debug.Log("OnKongregateUserSignedIn: " + userInfo);
		Startup.RestartGame();
	}
	
	private void OnPurchaseSuccess(string receiptData)
	{
		// Each On* handler raises its event directly, so subscribers must be attached before the
		// page replies.
		purchaseSuccessEvent(receiptData);
	}
	
	private void OnPurchaseFail(string error)
	{
		purchaseFailedEvent(error);
	}
	
	private void OnItemList(string itemData)
	{
		itemsUpdatedEvent(itemData);
	}
	
	private void OnUserItems(string itemData)
	{
		userItemsUpdatedEvent(itemData);
	}
	
	private void OnAdsAvailable(string isAvailable)
	{
		// Only the presence of text is checked. Any non-empty string becomes true, and an empty or
		// null string becomes false.
		adsAvailableEvent(!String.IsNullOrEmpty(isAvailable));
	}
	
	private void OnAdOpened()
	{
		adOpenEvent();
	}
	
	private void OnAdCompleted(string isCompleted)
	{
		adCompletedEvent(!String.IsNullOrEmpty(isCompleted));
	}
	#endregion
}
