/*
 * Holds a Combo's two ingredient card IDs; the copy constructor lets Combo duplicate them without
 * sharing the object.
 */
using Newtonsoft.Json;

namespace LanviMex.Data
{
	public class ComboCards
	{
		public ComboCards() {}

		public ComboCards( ComboCards other ) {
			this.Card1 = other.Card1;
			this.Card2 = other.Card2;
		}

		[JsonProperty("card1")]
		public int Card1 { get; set; }

		[JsonProperty("card2")]
		public int Card2 { get; set; }
	}
}
