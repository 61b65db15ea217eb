/*
 * Builds the deck list from the "user_decks" array, skipping entries that convert to false; the
 * parameterless constructor leaves Decks null.
 */
using System.Collections.Generic;
using DorvaDex.Data;
using UnityEngine;

public class GetUserDecksReponse : GameServiceResponse
{
	public List<ServiceDeckData> Decks { get; set; }

	public GetUserDecksReponse()
	{
	}

	public GetUserDecksReponse(JSONObject json)
		: base(json)
	{
		Decks = new List<ServiceDeckData>();
		foreach (JSONObject item in json.GetField("user_decks").list)
		{
			if (item)
			{
				Decks.Add(new ServiceDeckData(item));
			}
		}
	}
}
