/*
 * One step box tier read from JSON: its name, banner text, hard currency cost and the cards and
 * items it holds.
 */
using Newtonsoft.Json;

public class StepBoxTierData
{
	[JsonProperty("tier_id")]
	public int TierId
	{
		get;
		private set;
	}

	[JsonProperty("tier_name")]
	public string TierName
	{
		get;
		private set;
	}

	[JsonProperty("banner_text")]
	public string BannerText
	{
		get;
		private set;
	}

	[JsonProperty("hc_cost")]
	public int HardCurrencyCost
	{
		get;
		private set;
	}

	/// <summary>
	/// Null if the JSON has no contents key.
	/// </summary>
	[JsonProperty("contents")]
	public StepBoxTierContentData Contents
	{
		get;
		private set;
	}
}
