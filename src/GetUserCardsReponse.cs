using System;
using System.Collections.Generic;
using DorvaDex.Data;
using UnityEngine;

public class GetUserCardsReponse : GameServiceResponse
{
	public List<ServiceCardData> Cards { get; set; }

	public GetUserCardsReponse()
	{
	}

	public GetUserCardsReponse(JSONObject json)
		: base(json)
	{
		Cards = new List<ServiceCardData>();
		int keyIndex = 0;
		JSONObject field = json.GetField("user_cards");
		foreach (JSONObject item in field.list)
		{
			if (item)
			{
				Cards.Add(new ServiceCardData(Convert.ToInt32(field.keys[keyIndex]), item));
			}
			// Skipped entries still advance keyIndex, which keeps each item paired with its own key.
			keyIndex++;
		}
	}
}
