/*
 * Keeps the player's user ID and password in PlayerPrefs and runs the startup sign-in handshake.
 * Startup registers a form hook that adds a no_sync field to common API requests. A coroutine then
 * waits until the API object exists and has a game auth token before it requests the user account.
 * OnUserAccount either finishes at once or, when the server offers a different user while local
 * credentials exist, declines automatically under the no_sync flag or shows ConfirmSyncPopup.
 * OnConfirmYes and OnConfirmNo are the two ways to resume from there. FinishAuthentication adopts
 * any new credentials, broadcasts CREDENTIALS_UPDATED and marks the manager Started.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[AddComponentMenu("Tyrant/Managers/Authentication Manager")]
public class AuthenticationManager : GameManager
{
	private GetUserAccountResponse _response;
	private const string CONF_MSG = "We've found an existing Havoc profile linked to your {0} account.  Would you like to use this Havoc profile?";

	public string UserID
	{
		get
		{
			// In dev mode the key becomes "user_id_debug", so debug and normal identities are
			// stored apart; a missing key reads as empty, which HasCredentials treats as signed
			// out.
			string key = "user_id" + (AppInfo.DevMode ? "_debug" : string.Empty);
			if (PlayerPrefs.HasKey(key))
			{
				return PlayerPrefs.GetString(key);
			}
			else
			{
				return string.Empty;
			}
		}

		set
		{
			string key = "user_id" + (AppInfo.DevMode ? "_debug" : string.Empty);
			PlayerPrefs.SetString(key, value);
		}
	}

	public string Password
	{
		get
		{
			string key = "password" + (AppInfo.DevMode ? "_debug" : string.Empty);
			if (PlayerPrefs.HasKey(key))
			{
				return PlayerPrefs.GetString(key);
			}
			else
			{
				return string.Empty;
			}
		}

		set
		{
			string key = "password" + (AppInfo.DevMode ? "_debug" : string.Empty);
			PlayerPrefs.SetString(key, value);
		}
	}

	public bool HasCredentials
	{
		get
		{
			return !string.IsNullOrEmpty(UserID);
		}
	}

	public bool NoSync
	{
		get
		{
			// Only the key's presence counts; the 1 written by StopSync is never read.
			return PlayerPrefs.HasKey("no_sync");
		}
	}

	public override void Startup()
	{
		if (HasCredentials)
		{
			Debug.Log("authentication has credentials: " + UserID);
			
			Messenger.Broadcast("CREDENTIALS_UPDATED");
		}
		
		SynapseServer.RegisterCommonAPIFields(APIFields);
		
		Messenger<string>.Broadcast("LOADING_EVENT", "Authenticating user...");
		
		StartCoroutine(StartRoutine());
	}

	IEnumerator StartRoutine()
	{
		var kongAPI = KongregateAPI.GetAPI();
		// Polls once per frame, first for the API object and then for a non-empty auth token.
		while (kongAPI == null)
		{
			yield return null;
			kongAPI = KongregateAPI.GetAPI();
		}
		
		while (string.IsNullOrEmpty(kongAPI.Services.GetGameAuthToken()))
		{
			yield return null;
		}
		
		GetUserAccount();
	}

	public override void Shutdown()
	{
		_status = TManagerStatus.Shutdown;
	}
	
	private void APIFields(WWWForm form)
	{
		if (NoSync)
		{
			form.AddField("no_sync", "no_sync");
		}
	}
	
	public void ResetCredentials()
	{
		UserID = string.Empty;
		Password = string.Empty;
		
		// DeleteAll wipes every PlayerPrefs key, including no_sync and the challenge dialog flags.
		PlayerPrefs.DeleteAll();

		Messenger.Broadcast("CREDENTIALS_UPDATED");
	}

	public void GetUserAccount()
	{
		StartCoroutine(Service.GetUserAccount(OnUserAccount));
	}

	void OnUserAccount(GetUserAccountResponse response)
	{
		Debug.Log("user account received result: " + response.Response.Result);

		_response = response;

		Managers.Analytics.logCortexEvent("tutorial", "0", "1");
		
		// A server-supplied NewUser only needs a decision when this device already holds a user
		// ID.
		if (_response.NewUser.Length > 0 && HasCredentials)
		{
			if (NoSync)
			{
				OnConfirmNo();
			}
			else
			{
				Managers.Popup.Load<ConfirmSyncPopup>().Init(_response).Show();
			}
			
			return;
		}

		FinishAuthentication();
	}
	
	public void OnConfirmYes()
	{
		FinishAuthentication();
	}
	
	public void OnConfirmNo()
	{
		// Emptying NewUser makes FinishAuthentication keep the local credentials and skip the
		// tutorial setting.
		_response.NewUser = string.Empty;
		StopSync();
		
		FinishAuthentication();
	}
	
	public void StopSync()
	{
		PlayerPrefs.SetInt("no_sync", 1);
	}
	
	public void ResetSync()
	{
		PlayerPrefs.DeleteKey("no_sync");
	}

	public void FinishAuthentication()
	{
		if (_response.NewUser.Length > 0)
		{
			UserID = _response.NewUser;
			Password = _response.NewPassword;
			Debug.Log("new user id: " + UserID);
		}
		
		if (_response.UseStaging)
		{
			AppInfo.EnableStagingMode(true);
		}

		Messenger.Broadcast("CREDENTIALS_UPDATED");
		_status = TManagerStatus.Started;

		if (_response.NewUser.Length > 0 && !_response.IsNewInstall)
		{
			Managers.Player.TutorialSetting = 1;
		}

		Managers.Analytics.logCortexEvent("tutorial", "0", "5");

	}

	public void OnKongLogged()
	{
	}
}
