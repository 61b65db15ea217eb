/*
 * Holds the upgrade cost table for one rarity, read from a JSON object whose key is the rarity and
 * whose children map numeric keys to costs.
 */
using System;
using DorvaDex.Data;

public class ServiceCardUpgradeCostData : ServiceData
{
	public ServiceCardUpgradeCostData() : base()
	{
            Costs = new int[0];
	}

	public ServiceCardUpgradeCostData(JSONObject json)
	{
		Map(json);
	}


	public int Rarity
	{
            get;
            set;
	}

        public int[] Costs
        {
            get;
            set;
        }

	public override void Map(JSONObject json)
	{
            // Map skips base.Map. Parse throws on a key that is not numeric.
            Rarity = Int32.Parse(json.Key);
            // With keys "1", "2" and "999" the array has length 4. Index 0 takes the 999 entry,
            // index 3 stays 0, and a key such as "5" would fall outside the array.
            Costs = new int[json.numChildren + 1];

            foreach (string key in json.keys)
            {
                int keyValue = Int32.Parse(key);
                if (keyValue == 999) {
                        keyValue = 0;
                }
                Costs[keyValue] = json[key].OwnToJSONInt(0);
            }
	}
}
