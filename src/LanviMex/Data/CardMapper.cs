/*
 * Reads card definitions from XML. Map(doc) runs Map(element) on each "unit" child of the root
 * element. Each element supplies the card's fixed fields, then a base level read from the element
 * itself, then one level per "upgrade" child. loadCardLevel builds each level from the one before
 * it, so attack, health and skills that a level leaves out carry over from the previous level.
 * rawHealthByLevel is shared by every call made on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using DorvaDex.Data;
using LanviMex.Utils;

namespace LanviMex.Data
{
	public class CardMapper : IDataMapper
	{
		// Unscaled health of each level loaded so far, so the next level inherits the raw value.
		private Dictionary<CardLevelStats, int> rawHealthByLevel = new Dictionary<CardLevelStats, int>();

		public CardMapper()
		{
		}

		public List<XmlObject> Map( XmlDocument doc )
		{
			List<XmlObject> cards = new List<XmlObject>();
			
			// Only direct "unit" children of the root are read, in document order.
			foreach(XmlNode node in doc.DocumentElement.SelectNodes("unit"))
			{
				Card card = (Map(node as XmlElement) as Card);
				cards.Add( card );
			}
			
			return cards;
		}
		
		public XmlObject Map(XmlElement element)
		{
			Card card = new Card();
			card.ID						= element.NodeToInt("id");
			// Only upgrade levels can raise maxLevel, so the base level's own "level" value is
			// never counted. For example, upgrades numbered 2 and 3 give 3, and a card with no
			// upgrades keeps 1.
			card.maxLevel					= 1;
			// The lookup key is built from the card ID, and the XML name is the fallback text when
			// no localized string exists.
			card.Name					= LocalizationUtil.getLocalizedString("Strings/unit_" + card.ID + "_name", element.NodeToString("name"));
			card.Desc					= LocalizationUtil.getLocalizedString("Strings/unit_" + card.ID + "_desc", element.NodeToString("desc"));
			card.Picture				= element.NodeToString("picture");
			card.Video					= element.NodeToString("video");
			card.BundleID				= element.NodeToInt("asset_bundle");
			card.CharacterBustBundleID	= element.NodeToInt("character_bust_asset_bundle", 0);
			card.Rarity					= element.NodeToInt("rarity");
			card.IsCommander			= (element.NodeToInt("commander", 0) > 0);
			card.CardSet				= element.NodeToInt("set");
			// IsCombo, IsFinalForm and IsUpgradeBoost come only from the set number, and only the
			// listed values turn them on.
			card.IsCombo				= (card.CardSet == 1001 || card.CardSet == 1002);
			card.IsFinalForm			= (card.CardSet == 3001 || card.CardSet == 3002 || card.CardSet == 3003 || card.CardSet == 3004);
			card.IsHidden				= (element.NodeToInt("hidden", 0) > 0);
			card.DefenseCardID			= element.NodeToInt("defense_card_id", 0);
			card.Type					= element.NodeToInt("type");
			// The invariant culture makes "1.5" parse the same under any locale. A missing value
			// gives 1, and text that is not a number throws FormatException.
			card.ComboAttackMultiplier	= float.Parse(element.NodeToString("attack_multiplier", "1"), CultureInfo.InvariantCulture);
			card.ComboHealthMultiplier	= float.Parse(element.NodeToString("health_multiplier", "1"), CultureInfo.InvariantCulture);
			card.IsUpgradeBoost			= (card.CardSet == 9000);
			card.Salvage_Amount			= element.NodeToInt("salvage_amount");			

			List<CardLevelStats> stats = new List<CardLevelStats>();
			// This zero seed is the "previous level" for the base level, so a card without attack
			// or health gets 0.
			CardLevelStats level = new CardLevelStats() { Attack = 0, Health = 0 };
			level = loadCardLevel(element, level);
			stats.Add(level);
			
			// Upgrade order matters, because each upgrade inherits from the level parsed just
			// before it.
			foreach(XmlNode child in element.SelectAllNodes("upgrade"))
			{
				level = loadCardLevel(child, level);

				stats.Add(level);

				if(level.Level > card.maxLevel)
				{
					card.maxLevel = level.Level;
				}
			}

			card.stats 					= stats;
			
			card.Traits						= new List<String>();

			foreach(XmlNode child in element.SelectAllNodes("trait"))
			{
				card.Traits.Add(child.OwnNodeToString(string.Empty));
			}
			
			card.LeaderNoPVPDrop			= element.NodeToBool("no_pvp_drop");
			card.LeaderGreetingSound		= element.NodeToString("sound_greeting");
			card.LeaderHappySound			= element.NodeToString("sound_happy");
			card.LeaderSadSound				= element.NodeToString("sound_sad");
		
			XmlNode childAsset = element.SelectSingleNode("fight_pose_asset");
			if (childAsset != null) {
				card.FightPoseAsset = new ServiceAssetPrefabData();
				card.FightPoseAsset.assetName = childAsset.OwnAttributeToString("asset");
				card.FightPoseAsset.assetBundleID = childAsset.OwnAttributeToInt("bundle_id");
			} else {
				card.FightPoseAsset = null;
			}

			XmlNode childAssetFlipped = element.SelectSingleNode("fight_pose_asset_flipped");
			if (childAssetFlipped != null) {
				card.FightPoseAssetFlipped = new ServiceAssetPrefabData();
				card.FightPoseAssetFlipped.assetName = childAssetFlipped.OwnAttributeToString("asset");
				card.FightPoseAssetFlipped.assetBundleID = childAssetFlipped.OwnAttributeToInt("bundle_id");
			} else {
				card.FightPoseAssetFlipped = null;
			}

			card.ReleaseTime = element.NodeToInt("release_time");

			return card;
		}

		protected CardLevelStats loadCardLevel(XmlNode element, CardLevelStats lastLevel)
		{
			CardLevelStats card = new CardLevelStats();
			card.Level					= element.NodeToInt("level", 1);
			card.Attack					= element.NodeToInt("attack", lastLevel.Attack);
			int lastRawHealth;
			// Health falls back to the previous level's raw value, taken from the dictionary. When
			// that level was never stored there, its Health is used instead.
			if(!rawHealthByLevel.TryGetValue(lastLevel, out lastRawHealth))
			{
				lastRawHealth = lastLevel.Health;
			}
			int rawHealth				= element.NodeToInt("health", lastRawHealth);
			card.Health					= rawHealth;

			
			card.Skills						= new List<ServiceSkillData>();
			
			foreach(XmlNode child in element.SelectAllNodes("skill"))
			{
				ServiceSkillData serviceSkillData = new ServiceSkillData();
				serviceSkillData.SkillID = child.OwnAttributeToString("id");
				serviceSkillData.X = child.OwnAttributeToInt("x");
				serviceSkillData.S = child.OwnAttributeToString("s");
				serviceSkillData.Y = child.OwnAttributeToString("y");

				int parsedValue = 0;
				// TryParse leaves 0 when the attribute is missing or not an integer, so a bad p or
				// v never throws.
				int.TryParse(child.OwnAttributeToString("p"), out parsedValue);
				serviceSkillData.P = parsedValue;
				parsedValue = 0;
				int.TryParse(child.OwnAttributeToString("v"), out parsedValue);
				serviceSkillData.V = parsedValue;
		
				// A skill with an empty id is parsed and then dropped.
				if(serviceSkillData.SkillID == string.Empty)
				{
					continue;
				}
				
				card.Skills.Add(serviceSkillData);
			}

			// Skills from the previous level are appended only when their id is missing from this
			// level, so a same-id entry here replaces the older one. For example, previous A,B
			// plus current B gives B(new),A before sorting.
			foreach(ServiceSkillData lastSkill in lastLevel.Skills)
			{
				bool found = false;
				foreach(ServiceSkillData currentSkill in card.Skills)
				{
					if(currentSkill.SkillID == lastSkill.SkillID)
					{
						found = true;
					}
				}

				if(!found)
				{
					card.Skills.Add(lastSkill);
				}
			}

			// Skills are sorted in ascending order of the value from Managers.Card.getSkillOrder.
			// List.Sort is not stable, so skills with equal order may come out in any order.
			card.Skills.Sort(
				delegate(ServiceSkillData i1, ServiceSkillData i2)
				{
					int order1 = Managers.Card.getSkillOrder(i1.SkillID);
					int order2 = Managers.Card.getSkillOrder(i2.SkillID);
					
					return order1.CompareTo(order2);
				});

			// The raw health is stored under this level so that the next upgrade's lookup can find
			// it.
			rawHealthByLevel[card] = rawHealth;
			return card;
		}
	}
}
