/*
 * Mission definition deserialized by Newtonsoft, with a localized name and description looked up
 * by mission ID.
 */
using Newtonsoft.Json;
using LanviMex.Utils;

namespace LanviMex.Data
{
	public class Mission
	{
		[JsonProperty("id")]
		public int ID;
				
		[JsonProperty("name")]
		private readonly string _name;
		
		[JsonProperty("desc")]
		private readonly string _desc;
		
		[JsonProperty("enemy_name")]
		public string EnemyName;
		
		[JsonProperty("health")]
		public string EnemyHealth;
		
		[JsonProperty("commander")]
		public int CommanderID;

		[JsonProperty("commander_level")]
		public int CommanderLevel;
		
		[JsonProperty("energy")]
		public int EnergyReq;
		
		/// <summary>
		/// Looks up the key "Strings/mission_" + ID + "_name", for example
		/// "Strings/mission_12_name" for ID 12, and passes the raw JSON name as the second
		/// argument. Desc follows the same pattern with "_desc".
		/// </summary>
		public string Name
		{
			get
			{
				return LanviMex.Utils.LocalizationUtil.getLocalizedString ("Strings/mission_" + ID + "_name", _name);
			}
		}
		
		public string Desc
		{
			get
			{
				return LanviMex.Utils.LocalizationUtil.getLocalizedString ("Strings/mission_" + ID + "_desc", _desc);
			}
		}
	}
}
