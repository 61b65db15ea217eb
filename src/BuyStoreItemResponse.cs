/*
 * Store purchase response that fills NewCards from "new_units", or uses an empty list when that
 * field is absent.
 */
using System.Collections.Generic;
using DorvaDex.Data;
using LanviMex.Utils;


public class BuyStoreItemResponse : PurchasableItemResponse
{
	public BuyStoreItemResponse (JSONObject json) : base (json) {
		if(json.HasField ("new_units")) {
			NewCards = json.ToJSONList<ServiceCardData> ("new_units");
		}
		else {
			NewCards = new List<ServiceCardData>();
		}
	}
}
