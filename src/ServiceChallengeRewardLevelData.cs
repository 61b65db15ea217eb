/*
 * Describes one challenge reward level: an item id, its quantity and win points, set either
 * directly or by reading a JSON object after the base ServiceData mapping has run.
 */
using DorvaDex.Data;

public class ServiceChallengeRewardLevelData : ServiceData
{
    public ServiceChallengeRewardLevelData() { }

    public ServiceChallengeRewardLevelData(JSONObject json)
    {
        Map(json);
    }

    /// <summary>
    /// Without the optional arguments, a reward gives one of the item and zero win points.
    /// </summary>
    public ServiceChallengeRewardLevelData(int item_id, int quant = 1, int points = 0)
    {
        ItemID = item_id;
        ItemQuantity = quant;
        WinPoints = points;
    }

    public int ItemID { get; set; }
    public int ItemQuantity { get; set; }
    public int WinPoints { get; set; }

    public override void Map(JSONObject json)
    {
        base.Map(json);

        ItemID = json.ToJSONInt("reward_item_id");
        ItemQuantity = json.ToJSONInt("reward_item_amount");
        WinPoints = json.ToJSONInt("win_points");
    }
}
