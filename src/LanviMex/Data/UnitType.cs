/*
 * Unit type entry from JSON: a numeric ID, a plain unlocalized name, a card back asset and a logo.
 */
using Newtonsoft.Json;

namespace LanviMex.Data
{
	public class UnitType
	{
		[JsonProperty("id")]
		public int ID { get; private set; }
		
		[JsonProperty("name")]
		public string Name { get; private set; }

		[JsonProperty("cardBack")]
		public string CardBackAsset;

		[JsonProperty("logo")]
		public string Logo;
	}
}
