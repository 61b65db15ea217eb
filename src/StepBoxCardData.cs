/*
 * Card entry in a step box tier, read from JSON; level and quantity default to 1 when the key is
 * absent.
 */
using Newtonsoft.Json;

public class StepBoxCardData
{
	[JsonProperty("id")]
	public int ID
	{
		get;
		private set;
	}

	[JsonProperty("min_rarity")]
	public int MinRarity
	{
		get;
		private set;
	}

	[JsonProperty("level")]
	public readonly int Level = 1;

	[JsonProperty("quantity")]
	public readonly int Quantity = 1;
}
