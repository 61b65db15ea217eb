/*
 * One level's health, attack and skills for a card, read from JSON or built by Card for the base
 * level.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace LanviMex.Data
{
	public class CardUpgrade
	{
		[JsonProperty("level")]
		public int Level { get; private set; }
		
		[JsonProperty("health")]
		public int Health { get; private set; }

		[JsonProperty("attack")]
		public int Attack { get; private set; }
		
		[JsonProperty("skill")]
		public readonly List<ServiceSkillData> Skills = new List<ServiceSkillData>();

		/// <summary>
		/// Builds the base level, so Level is fixed at 1; a null skill list becomes empty, and any
		/// other list is copied.
		/// </summary>
		public CardUpgrade( int health, int attack, List<ServiceSkillData> skills ) {
			Level = 1;
			Health = health;
			Attack = attack;
			Skills = new List<ServiceSkillData>(skills ?? new List<ServiceSkillData>());
		}
	}
}
