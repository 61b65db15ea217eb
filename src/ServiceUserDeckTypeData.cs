/*
 * Maps per-deck-type integers from a JSON object whose keys are deck type IDs, reading one value
 * for each type listed in the player's loaded config; for type 3 it reads field "3". If the config
 * or its deck type list is not loaded yet, the dictionary stays empty.
 */
using System.Collections.Generic;
using UnityEngine;
using LanviMex.Utils;
using DorvaDex.Data;

public class ServiceUserDeckTypeData : ServiceData
{
	public Dictionary<int, int> DeckTypeDict { get; set; }

	public ServiceUserDeckTypeData()
	{
		DeckTypeDict = new Dictionary<int, int>();
	}

	public ServiceUserDeckTypeData(JSONObject json)
	{
		Map(json);
	}

	public override void Map(JSONObject json)
	{
		base.Map(json);
		DeckTypeDict = new Dictionary<int, int>();
		if (Managers.Player.ConfigData != null && Managers.Player.ConfigData.DeckTypes != null)
		{
			foreach (ServiceDeckTypeData deckType in Managers.Player.ConfigData.DeckTypes)
			{
				// A deck type ID listed twice in the config makes Add throw.
				DeckTypeDict.Add(deckType.DeckTypeID, JSONUtils.ToJSONInt(json, deckType.DeckTypeID.ToString(), 0));
			}
		}
	}
}
