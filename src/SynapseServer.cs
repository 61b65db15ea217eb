using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The game server connection. Each API message is one form POST to the server URL: the message
/// name (also in the query string, "?message=init"), the player's credentials once known, the
/// fields every registered provider adds (client version, session, cached data versions, ...) and
/// the message's own arguments, each as text.
/// </summary>
public class SynapseServer
{
	/// <summary>
	/// Shared by every connection; a manager registers its provider once in Startup.
	/// </summary>
	private static readonly List<Action<WWWForm>> _commonAPIFields = new List<Action<WWWForm>>();

	private string _url;
	private string _userID;
	private string _password;

	public SynapseServer(string url)
	{
		_url = url;
	}

	/// <summary>
	/// Adds a provider of fields sent with every message. Providers of a manager destroyed since
	/// (the managers are rebuilt when the game restarts) are dropped.
	/// </summary>
	public static void RegisterCommonAPIFields(Action<WWWForm> callback)
	{
		_commonAPIFields.RemoveAll(IsDestroyed);
		_commonAPIFields.Add(callback);
	}

	private static bool IsDestroyed(Action<WWWForm> callback)
	{
		UnityEngine.Object owner = callback.Target as UnityEngine.Object;
		return callback.Target != null && owner == null;
	}

	public void SetCredentials(string userID, string password)
	{
		_userID = userID;
		_password = password;
	}

	/// <summary>
	/// Starts the request and returns it at once; the caller waits for isDone. Without the common
	/// fields only the name, the credentials and the arguments are sent.
	/// </summary>
	public WWW CallAPI(string apiName, Hashtable args, bool addCommonFields)
	{
		WWWForm form = new WWWForm();
		form.AddField("message", apiName);
		if (!string.IsNullOrEmpty(_userID))
		{
			form.AddField("user_id", _userID);
			form.AddField("password", _password);
		}

		if (addCommonFields)
		{
			_commonAPIFields.RemoveAll(IsDestroyed);
			foreach (Action<WWWForm> callback in _commonAPIFields.ToArray())
			{
				callback(form);
			}
		}

		if (args != null)
		{
			foreach (DictionaryEntry arg in args)
			{
				form.AddField(arg.Key.ToString(), Convert.ToString(arg.Value, CultureInfo.InvariantCulture));
			}
		}

		string separator = _url.Contains("?") ? "&" : "?";
		return new WWW(_url + separator + "message=" + Uri.EscapeDataString(apiName), form);
	}
}
