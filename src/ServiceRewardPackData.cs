/*
 * Item data for a reward pack, built from an ID, quantity, display order and chance flag.
 */
using Newtonsoft.Json;

public class ServiceRewardPackData : ServiceUserItemData
{
    [JsonProperty("chance")]
    public readonly bool IsChanceItem;

    public ServiceRewardPackData(int pack_id, int quant = 1, int display_order = 999, bool chance_item = false)
    {
        ItemID = pack_id;
        Number = quant;
        Order = display_order;
        IsChanceItem = chance_item;
    }
}
