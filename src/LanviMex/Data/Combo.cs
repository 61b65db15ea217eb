/*
 * Pairs two ingredient card IDs, held in a ComboCards object, with a result card ID from JSON, and
 * adds runtime research, unit index and ownership fields.
 */
using LanviMex.Utils;
using Newtonsoft.Json;
using DorvaDex;

namespace LanviMex.Data
{
	public class Combo
	{
		public Combo() {
			Cards = new ComboCards();
		}

		/// <summary>
		/// Copies only the result ID and a fresh ComboCards; researched, the unit indexes and the
		/// owned flags keep their defaults.
		/// </summary>
		public Combo( Combo old ) {
			this.resultCardID = old.resultCardID;
			this.Cards = new ComboCards( old.Cards );
		}

		[JsonProperty("card_id")]
		public int resultCardID { get; set; }

		[JsonProperty("cards")]
		public ComboCards Cards { get; set; }

		/// <summary>
		/// Reads and writes through Cards, so Cards must not be null.
		/// </summary>
		public int comboCard1ID {
			get {
				return Cards.Card1;
			}
			set {
				Cards.Card1 = value;
			}
		}

		public int comboCard2ID {
			get {
				return Cards.Card2;
			}
			set {
				Cards.Card2 = value;
			}
		}

		public bool researched { get; set; }
		public UnitIndex comboCard1UID { get; set; }
		public UnitIndex comboCard2UID { get; set; }
		public bool card1Owned { get; set; }
		public bool card2Owned { get; set; }

		public override string ToString() {
			return string.Format( "[Combo: Card1={0}, Card2={1}, Result={2}]", comboCard1ID, comboCard2ID, resultCardID );
		}

		/// <summary>
		/// Ignores ingredient order: 5 + 7 -&gt; 9 equals 7 + 5 -&gt; 9, but not 5 + 7 -&gt; 8.
		/// </summary>
		public bool Equals( Combo other ) {
			return resultCardID == other.resultCardID &&
					(( comboCard1ID == other.comboCard1ID && comboCard2ID == other.comboCard2ID ) ||
					( comboCard2ID == other.comboCard1ID && comboCard1ID == other.comboCard2ID ));
		}

		/// <summary>
		/// Swaps IDs, unit indexes and owned flags together so each card keeps its own data; Equals
		/// still matches the unflipped combo.
		/// </summary>
		public void FlipRecipe() {
			int temp = comboCard1ID;
			comboCard1ID = comboCard2ID;
			comboCard2ID = temp;

			UnitIndex tempIndex = comboCard1UID;
			comboCard1UID = comboCard2UID;
			comboCard2UID = tempIndex;

			bool tempOwned = card1Owned;
			card1Owned = card2Owned;
			card2Owned = tempOwned;
		}
	}
}
