/*
 * One card set's ID, name and picture from JSON; the integer visible flag becomes Visible, true
 * only above zero.
 */
using Newtonsoft.Json;

namespace LanviMex.Data
{
	public class CardSet
	{
		[JsonProperty("id")]
		public int ID { get; private set; }
		
		[JsonProperty("name")]
		public string Name { get; private set; }
		
		[JsonProperty("picture")]
		public string Icon { get; private set; }
		
		[JsonProperty("visible")]
		private readonly int _visible;
		public bool Visible {
			get {
				return _visible > 0;
			}
		}
	}
}
