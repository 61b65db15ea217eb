/*
 * Unit trait read from JSON; its display name is localized with a key built from the lowercased
 * raw name.
 */
using Newtonsoft.Json;
using LanviMex.Utils;

namespace LanviMex.Data
{
    public class UnitTrait
    {
		[JsonProperty("id")]
		public string ID { get; private set; }
		
		[JsonProperty("name")]
		private readonly string _name;
		
		[JsonProperty("icon")]
		public string Icon { get; private set; }
		
		/// <summary>
		/// For example, the name "Armored" looks up "Strings/trait_armored_name".
		/// </summary>
		public string Name
		{
			get
			{
				return LanviMex.Utils.LocalizationUtil.getLocalizedString ("Strings/trait_" + _name.ToLower() + "_name", _name);
			}
		}
    }
}
