/*
 * Holds reward choices read from JSON: lists of cards and of mythic fragments, each fragment with
 * its set numbers and an ID.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

public class GiveFragmentData
{
	[JsonProperty("sets")]
	public readonly List<int> Sets = new List<int>();

	[JsonProperty("fragment_id")]
	private readonly string fragmentID = "random";

	/// <summary>
	/// "random" maps to 0 and any other string is parsed as an integer, so "12" gives 12.
	/// </summary>
	public int ID { get { return fragmentID.Equals("random") ? 0 : int.Parse(fragmentID); } }
}

public class ItemChoiceData
{
	[JsonProperty("give_card")]
	public readonly List<GiveCardData> GiveCard = new List<GiveCardData>();

	[JsonProperty("give_mythic_fragment")]
	public readonly List<GiveFragmentData> GiveFragment = new List<GiveFragmentData>();
}
