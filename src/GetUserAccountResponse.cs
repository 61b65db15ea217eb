/*
 * Turns an account reply into credentials, name changes, two user records, owned cards and decks.
 * The flags arrive as integers: use_staging and invalid_credentials count when above zero,
 * new_install only when exactly 1. Cards are built by pairing each entry of "user_cards" with its
 * key, converted to an integer and passed alongside the entry to ServiceCardData, and decks then
 * come from "user_decks".
 */
using System.Collections.Generic;
using DorvaDex.Data;
using UnityEngine;

public class GetUserAccountResponse : GameServiceResponse
{
	public string NewPassword { get; set; }

	public string NewName { get; set; }

	public string NewUser { get; set; }

	public string NameMessage { get; set; }

	public string PlatformLink { get; set; }

	public bool UseStaging { get; set; }

	public bool IsNewInstall { get; set; }

	public ServiceUserData UserData { get; set; }

	public ServiceUserData NewUserData { get; set; }

	public List<ServiceCardData> Cards { get; set; }

	public List<ServiceDeckData> Decks { get; set; }

	public bool InvalidCredentials { get; set; }

	/// <summary>
	/// Parameterless constructor leaves every property at its default.
	/// </summary>
	public GetUserAccountResponse()
	{
	}

	public GetUserAccountResponse(JSONObject json)
		: base(json)
	{
		NewPassword = json.ToJSONString("new_password");
		NewName = json.ToJSONString("new_name");
		NewUser = json.ToJSONString("new_user");
		NameMessage = json.ToJSONString("name_message");
		PlatformLink = json.ToJSONString("platform_link");
		UseStaging = json.ToJSONInt("use_staging") > 0;
		IsNewInstall = json.ToJSONInt("new_install") == 1;
		UserData = new ServiceUserData(json.GetField("user_data"));
		NewUserData = new ServiceUserData(json.GetField("new_user_data"));
		InvalidCredentials = json.ToJSONInt("invalid_credentials") > 0;
		Cards = new List<ServiceCardData>();
		int keyIndex = 0;
		JSONObject field = json.GetField("user_cards");
		if (field == null)
		{
			// With no "user_cards" field the constructor stops here, so Decks stays null while
			// Cards is an empty list.
			return;
		}
		foreach (JSONObject item in field.list)
		{
			if (item)
			{
				Cards.Add(new ServiceCardData(System.Convert.ToInt32(field.keys[keyIndex]), item));
			}
			// keyIndex advances even for skipped entries so it stays in step with field.keys.
			keyIndex++;
		}
		Decks = new List<ServiceDeckData>();
		foreach (JSONObject deck in json.GetField("user_decks").list)
		{
			if (deck)
			{
				Decks.Add(new ServiceDeckData(deck));
			}
		}
	}
}
