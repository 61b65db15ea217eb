/*
 * Carries a card's health, attack and skills at one level, as built by Card.getLevel from its base
 * upgrade.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorvaDex;

namespace LanviMex.Data
{
	public class CardLevelStats
	{
		public int Level { get; set; }
		public int Attack { get; set; }
		public List<ServiceSkillData> Skills { get; set; }

		private int _health;
		/// <summary>
		/// Stores the unscaled value and applies Managers.Player.CombatHealthMod on every read: 100
		/// at a mod of 1.5 reads as 150, and Math.Round sends 2.5 to 2.
		/// </summary>
		public int Health {
			get {
				return (int)Math.Round(_health * Managers.Player.CombatHealthMod);
			}

			set {
				_health = value;
			}
		}

		public CardLevelStats() {
			Skills = new List<ServiceSkillData>();
		}

		public CardLevelStats( CardUpgrade baseStats ) {

			if( baseStats.Level != 1 ) {
				_Log<SLog.Data>.Warn("Initializing a CardLevelStats from a CardUpgrade at level {0} (should only use the level 1 upgrade)", baseStats.Level);
			}

			Level = baseStats.Level;
			_health = baseStats.Health;
			Attack = baseStats.Attack;
			Skills = new List<ServiceSkillData>(baseStats.Skills ?? new List<ServiceSkillData>());
		}
	}
}
