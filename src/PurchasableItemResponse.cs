/*
 * Reads the result of a purchase-like action: new currency totals, new items, a banner prefab and
 * optional hero XP rewards. NewCards is not assigned here; VerifyPurchaseResponse fills it.
 */
using System.Collections.Generic;
using DorvaDex.Data;
using UnityEngine;

public class PurchasableItemResponse : GameServiceResponse
{
	public List<ServiceCardData> NewCards;

	public List<ServiceUserItemData> NewItems;

	public ServiceAssetPrefabData bannerPrefab;

	public int hc { get; set; }

	public int sc { get; set; }

	public int sc2 { get; set; }

	public List<ServiceRewardUnitData> HeroXP { get; set; }

	public PurchasableItemResponse(JSONObject json)
		: base(json)
	{
		json.DeserializeField<ServiceAssetPrefabData>("banner_prefab", ref bannerPrefab);
		json.DeserializeField<List<ServiceUserItemData>>("new_items", ref NewItems);
		if (json.HasField("hero_xp"))
		{
			HeroXP = json.ToJSONList<ServiceRewardUnitData>("hero_xp");
		}
		hc = json.ToJSONInt("new_hc");
		sc = json.ToJSONInt("new_sc");
		// sc2 holds the "new_salvage" total.
		sc2 = json.ToJSONInt("new_salvage");
	}
}
