/*
 * Mutable combat state for one card or hero; the card and hero constructors set MaxHealth to the
 * starting Health.
 */
namespace LanviMex.Data
{
	public class CombatEntity
	{
		public int CardID;	// reference to the original card, if entity is based on one
		public int MaxHealth;
		public int Attack;
		public int AttackBoost;
		public int AttackWeaken;
		public int Level = 1;
		public string Name = string.Empty;
		public int TurnsToActivate = 1;

		public int UID {
			get; private set;
		}

		/// <summary>
		/// Sets only UID, leaving Health, MaxHealth and Attack at 0 and Name empty.
		/// </summary>
		public CombatEntity( int UID ) {
			this.UID = UID;

			this.Health = 0;
		}

		public CombatEntity( int UID, int CardID, int Health, int Attack, int Level ) {
			this.UID = UID;
			this.CardID = CardID;
			this.Health = Health;

			this.MaxHealth = Health;
			this.Attack = Attack;
			this.Level = Level;

		}

		// for hero entity
		public CombatEntity( int UID, int CardID, int Health, string Name, int Level ) {
			this.UID = UID;
			this.CardID = CardID;
			this.Health = Health;

			this.MaxHealth = Health;
			this.Name = Name;
			this.Level = Level;
		}

		#region calculated values

		public int Health {
			get;
			set;
		}

		/// <summary>
		/// The sign of UID tells the kinds apart: positive is a card, negative a hero, and 0 is
		/// neither.
		/// </summary>
		public bool isCard {
			get {
				return UID > 0;	
			}
		}

		public bool isHero {
			get {
				return UID < 0;
			}
		}
		#endregion
	}
}
