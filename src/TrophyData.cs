/*
 * Trophy read from JSON, pairing a service asset prefab with a text label.
 */
using Newtonsoft.Json;

public class TrophyData
{
	[JsonProperty("asset_prefab")]
	public ServiceAssetPrefabData Prefab
	{
		get;
		private set;
	}

	[JsonProperty("label")]
	public string Label
	{
		get;
		private set;
	}
}
