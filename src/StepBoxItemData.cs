/*
 * Item entry of a step box tier, filled from JSON through its private setters.
 */
using Newtonsoft.Json;

public class StepBoxItemData
{
	[JsonProperty("id")]
	public int ID
	{
		get;
		private set;
	}

	[JsonProperty("quantity")]
	public int Quantity
	{
		get;
		private set;
	}

	[JsonProperty("item_pool")]
	public int ItemPool
	{
		get;
		private set;
	}
}
