/*
 * Salvage result: rewards come out through FieldValue, and new items go through DeserializeField
 * into a list that begins empty.
 */
using System.Collections.Generic;
using DorvaDex.Data;
using LanviMex.Utils;

public class SalvageCardResponse : GameServiceResponse
{
	public ServiceRewardData Rewards;
	public readonly List<ServiceUserItemData> NewItems = new List<ServiceUserItemData>();

	public SalvageCardResponse(DorvaDex.Data.JSONObject json) : base (json)
	{
		json.FieldValue<ServiceRewardData>("rewards", out Rewards);
		json.DeserializeField<List<ServiceUserItemData>>("new_items", ref NewItems);
	}
}
