/*
 * One read-only card level row from JSON, holding level, rarity, salvage, sp_cost and fusion_level
 * values.
 */
using Newtonsoft.Json;

namespace LanviMex.Data
{
	public class CardLevel
	{
		[JsonProperty("level")]
		public readonly int Level;

		[JsonProperty("rarity")]
		public readonly int Rarity;

		[JsonProperty("salvage")]
		public readonly int Salvage;

		[JsonProperty("sp_cost")]
		public readonly int SPCost;

		[JsonProperty("fusion_level")]
		public readonly int FusionLevel;
	}
}
