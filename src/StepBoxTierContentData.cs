/*
 * Holds a tier's card and item lists; each list starts empty, so an absent key leaves an empty
 * list, not null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

public class StepBoxTierContentData
{
	[JsonProperty("cards")]
	public readonly List<StepBoxCardData> Cards = new List<StepBoxCardData>();

	/// <summary>
	/// The JSON key is the singular "item", though it maps to a list.
	/// </summary>
	[JsonProperty("item")]
	public readonly List<StepBoxItemData> Items = new List<StepBoxItemData>();
}
