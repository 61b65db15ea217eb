/*
 * Describes one card definition read from JSON, along with helpers that derive display data from
 * it. Base health, attack and skills arrive as private fields. Once deserialization ends, they are
 * folded into Upgrades as a level 1 entry at index 0. getLevel replays those upgrades up to a
 * requested level to build a CardLevelStats, and MaxLevel is the upgrade count. The other
 * properties turn flags into booleans, map set and rarity numbers to categories and text, and
 * build picture asset names from Picture.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using DorvaDex;
using LanviMex.Utils;

namespace LanviMex.Data
{
	public class Card {
		#region Card Properties
		[JsonProperty("id")]
		public int ID { get; set; }

		[JsonProperty("asset_bundle")]
		public int BundleID { get; set; }

		[JsonProperty("character_bust_asset_bundle")]
		public int CharacterBustBundleID { get; set; }

		/// <summary>
		/// Integer flags from JSON; IsCommander, IsHidden and LeaderNoPVPDrop treat any value above
		/// zero as true, so 0 and negatives read as false.
		/// </summary>
		[JsonProperty("commander")]
		private readonly int _commander;

		[JsonProperty("hidden")]
		private readonly int _hidden;

		[JsonProperty("no_pvp_drop")]
		private readonly int _noPvpDrop;

		[JsonProperty("fight_pose_asset")]
		public ServiceAssetPrefabData FightPoseAsset { get; set; }

		[JsonProperty("fight_pose_asset_flipped")]
		public ServiceAssetPrefabData FightPoseAssetFlipped { get; set; }

		[JsonProperty("name")]
		private readonly string _name;

		[JsonProperty("desc")]
		private readonly string _desc;

		[JsonProperty("picture")]
		public string Picture { get; set; }

		/// <summary>
		/// Base stats and skills are never exposed directly; OnDeserializedMethod wraps them into
		/// the level 1 CardUpgrade at Upgrades[0].
		/// </summary>
		[JsonProperty("health")]
		private int _baseHealth;

		[JsonProperty("rarity")]
		public int Rarity { get; set; }

		[JsonProperty("type")]
		public int Type { get; set; }

		[JsonProperty("set")]
		public int CardSet { get; set; }

		[JsonProperty("skill")]
		private List<ServiceSkillData> _baseSkills = new List<ServiceSkillData>();

		[JsonProperty("attack")]
		private int _baseAttack;

		/// <summary>
		/// DefaultValue only records 1 as the default; Newtonsoft assigns it to a missing JSON
		/// value only when DefaultValueHandling includes Populate.
		/// </summary>
		[JsonProperty("attack_multiplier")]
		[DefaultValue(1)]
		public float ComboAttackMultiplier { get; set; }

		[JsonProperty("health_multiplier")]
		[DefaultValue(1)]
		public float ComboHealthMultiplier { get; set; }

		[JsonProperty("character")]
		public readonly string Character;

		[JsonProperty("defense_card_id")]
		public int DefenseCardID { get; set; }

		[JsonProperty("release_time")]
		public int ReleaseTime { get; set; }

		[JsonProperty("upgrade")]
		public List<CardUpgrade> Upgrades = new List<CardUpgrade>();

		[JsonProperty("trait")]
		public readonly List<string> Traits = new List<string>();
		#endregion

		[JsonProperty("sound_greeting")]
		public string LeaderGreetingSound { get; set; }

		[JsonProperty("sound_happy")]
		public string LeaderHappySound { get; set; }

		[JsonProperty("sound_sad")]
		public string LeaderSadSound { get; set; }
		#region Helper Properties

		/// <summary>
		/// Looks up Strings/unit_{ID}_name, e.g. Strings/unit_42_name, and passes the raw JSON name
		/// with the key; Desc follows the same pattern with _desc.
		/// </summary>
		public string Name {
			get {
				return LocalizationUtil.getLocalizedString("Strings/unit_" + ID + "_name", _name);
			}
		}

		public string Desc {
			get {
				return LocalizationUtil.getLocalizedString("Strings/unit_" + ID + "_desc", _desc);
			}
		}

		public bool IsCommander {
			get {
				return _commander > 0;
			}
		}

		public bool IsCharacter {
			get {
				return !string.IsNullOrEmpty(Character);
			}
		}

		public bool IsUpgradeBoost {
			get {
				return CardSet == 9000;
			}
		}

		public bool IsHidden {
			get {
				return _hidden > 0;
			}
		}

		public bool LeaderNoPVPDrop {
			get {
				return _noPvpDrop > 0;
			}
		}

		/// <summary>
		/// Lower-cases only the first character, so HeroOne becomes heroOne, and each LeaderPicture
		/// property appends its suffix, giving heroOne_card, heroOne_hud and so on. Picture must
		/// hold at least one character, since Substring(0, 1) throws on an empty string.
		/// </summary>
		private string LeaderPictureLowFirst {
			get {
				return ( Picture.Substring( 0, 1 ).ToLower() + Picture.Substring( 1 ) );
			}
		}

        public string LeaderPicture{
            get {
                return LeaderPictureLowFirst + "_card";
            }
        }

        public string LeaderPictureHUD {
            get {
                return LeaderPictureLowFirst + "_hud";
            }
        }
		
		public string LeaderPictureNode {
			get {
				return LeaderPictureLowFirst + "_node";
			}
		}

		public string LeaderPictureFull {
			get {
				return LeaderPictureLowFirst + "_full";
			}
		}

		public string LeaderPictureVictoryFull {
			get {
				return LeaderPictureLowFirst + "_victory_full";
			}
		}

		public string LeaderPictureDefeatFull {
			get {
				return LeaderPictureLowFirst + "_defeat_full";
			}
		}

		public string LeaderPictureDialog {
			get {
				return LeaderPictureLowFirst + "_dialog";
			}
		}

		public string LeaderPictureDialogFlipped {
			get {
				return LeaderPictureLowFirst + "_dialog_flipped";
			}
		}

		public string LeaderPictureVictoryDialog {
			get {
				return LeaderPictureLowFirst + "_victory_dialog";
			}
		}

		public string LeaderPictureDefeatDialog {
			get {
				return LeaderPictureLowFirst + "_defeat_dialog";
			}
		}

		public string LeaderPictureToken {
			get {
				return LeaderPictureLowFirst + "_token";
			}
		}

		public string LeaderPictureTokenSmall {
			get {
				return LeaderPictureLowFirst + "_token_small";
			}
		}

		public string LeaderPictureBust {
			get {
				return LeaderPictureLowFirst + "_bust";
			}
		}

		public string LeaderPictureBustFlipped {
			get {
				return LeaderPictureLowFirst + "_bust_flipped";
			}
		}

		public string LeaderPictureFight {
			get {
				return LeaderPictureLowFirst + "_fight";
			}
		}

		public string LeaderPictureFightFlipped {
			get {
				return LeaderPictureLowFirst + "_fight_flipped";
			}
		}

		/// <summary>
		/// IsUpgradeBoost, IsCombo and IsFinalForm each compare CardSet against fixed set IDs:
		/// 9000, then 1001 or 1002, then 3001 to 3004.
		/// </summary>
		public bool IsCombo {
			get {
				return (CardSet == 1001 ||
						CardSet == 1002);
			}
		}

		public bool IsFinalForm {
			get {
				return (CardSet == 3001 ||
						CardSet == 3002 ||
						CardSet == 3003 ||
						CardSet == 3004 );
			}
		}

		/// <summary>
		/// Counts the upgrade entries, base included, and asserts that the highest Level equals
		/// that count. With JSON levels 2 and 3 plus the base, both values are 3. DefaultIfEmpty(1)
		/// keeps Max from throwing on an empty list.
		/// </summary>
		public int MaxLevel {
			get {
				int upgradeMaxLevel = Upgrades.Select((stat) => stat.Level).DefaultIfEmpty(1).Max();
				int levelCount = Upgrades.Count;

				MilaNex.Assert(upgradeMaxLevel == levelCount,
					"Card {0} has bad max level, expected {1} based on number of levels specified, but max was actually {2}",
					Name, levelCount, upgradeMaxLevel);

				return levelCount;
			}
		}

		/// <summary>
		/// Unknown Rarity values yield ???; RarityDescriptionCamelCase mirrors this mapping with
		/// capitalised words.
		/// </summary>
		public string RarityDescription {
			get {
				switch (Rarity) {
					case ServiceConstants.CARD_RARITY_COMMON:
						return "common";
					case ServiceConstants.CARD_RARITY_RARE:
						return "rare";
					case ServiceConstants.CARD_RARITY_EPIC:
						return "epic";
					case ServiceConstants.CARD_RARITY_LEGENDARY:
						return "legendary";
					case ServiceConstants.CARD_RARITY_MYTHIC:
						return "mythic";
					default:
						return "???";
				}
			}
		}

		public string RarityDescriptionCamelCase {
			get {
				switch (Rarity) {
					case ServiceConstants.CARD_RARITY_COMMON:
						return "Common";
					case ServiceConstants.CARD_RARITY_RARE:
						return "Rare";
					case ServiceConstants.CARD_RARITY_EPIC:
						return "Epic";
					case ServiceConstants.CARD_RARITY_LEGENDARY:
						return "Legendary";
					case ServiceConstants.CARD_RARITY_MYTHIC:
						return "Mythic";
					default:
						return "???";
				}
			}
		}
		#endregion

		/// <summary>
		/// Starts from a copy of the base upgrade and applies each upgrade at or below the level.
		/// Levels above MaxLevel are clamped. A level below 1 matches nothing, so the base comes
		/// back unchanged.
		/// </summary>
		public CardLevelStats getLevel(int level) {
			if (level > MaxLevel) {
				level = MaxLevel;
			}

			CardLevelStats retVal = new CardLevelStats( Upgrades[0] );

			// Later entries overwrite earlier ones, and zero leaves a value unchanged. Base 100
			// health and 20 attack, level 2 with 120 health and 0 attack, and level 3 with 25
			// attack give getLevel(3) 120 health and 25 attack.
			IEnumerable<CardUpgrade> lvlStats = Upgrades.Where((levelStats) => levelStats.Level <= level);

			foreach( CardUpgrade upgrade in lvlStats ) {
				if (upgrade.Health > 0) {
					retVal.Health = upgrade.Health;
				}

				if (upgrade.Attack > 0) {
					retVal.Attack = upgrade.Attack;
				}

				foreach( ServiceSkillData levelSkill in upgrade.Skills ) {
					// A skill replaces every earlier entry with the same SkillID instead of
					// stacking.
					retVal.Skills.RemoveAll(( skill ) => skill.SkillID == levelSkill.SkillID);
					retVal.Skills.Add( levelSkill );
				}
			}

			// Final order follows the rank Managers.Card.getSkillOrder gives each SkillID, not the
			// order the levels added skills.
			retVal.Skills.Sort((i1, i2) => {
				int i1Order = Managers.Card.getSkillOrder( i1.SkillID );
				int i2Order = Managers.Card.getSkillOrder( i2.SkillID );
				return i1Order.CompareTo( i2Order );
			});

			return retVal;
		}

		public override string ToString() {
			return string.Format("[Card: ID={0}, Name={1} Picture={2}]", ID, Name, Picture);
		}

		/// <summary>
		/// Runs after Newtonsoft fills the private base fields; inserting at index 0 puts the base
		/// ahead of the JSON upgrades, which getLevel and MaxLevel rely on.
		/// </summary>
		[OnDeserialized]
		void OnDeserializedMethod(StreamingContext context) {
			Upgrades.Insert(0, new CardUpgrade(_baseHealth, _baseAttack, _baseSkills));
		}
	}
}
