/*
 * Fills a card's skill panel. It gathers the skills the card has from the given level up to its
 * max level and shows at most four of them in fixed Skill1–Skill4 slots, then adds the card's
 * first trait. Skills held at the given level are shown in black. Later ones are greyed out with a
 * lock and their unlock level, or left hidden when showLocked is false. The view's RectTransform
 * height is then set to fit the visible rows.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

using LanviMex.Data;

public class CardSkillsView : MonoBehaviour
{
	public CardSkillsView() {
	}
	
	/// <summary>
	/// Shorthand that includes locked skills and leaves the title flag false.
	/// </summary>
	public void showSkillsForCard(int cardID, int level) {
		showSkillsForCard(cardID, level, true);
	}
	
	public void showSkillsForCard(int cardID, int level, bool showLocked, bool showTitle = false) {
		Card card = Managers.Card.GetCardByID(cardID);
		// Only the first trait is used; a card with no traits gets an empty string and no trait
		// row.
		string trait = card.Traits.Count > 0 ? card.Traits[0] : string.Empty;
		
		List<ServiceSkillData> skillList = new List<ServiceSkillData>();
		Hashtable skillLvls = new Hashtable();
		// Walks levels upward starting at the given level, so each skill keeps the lowest level at
		// or above it where its key appears. For example, with level 2, a skill listed at levels 2
		// and 3 records 2, while a skill that only exists below level 2 is never collected.
		for (int i=level;i<=card.MaxLevel;i++) {
			List<ServiceSkillData> skillsAtLevel = Managers.Card.GetCardStats(cardID, i).Skills;
			for (int s=0;s<skillsAtLevel.Count;s++) {
				if (!skillLvls.ContainsKey( keyForSkill(skillsAtLevel[s]) )) {
					skillLvls[keyForSkill(skillsAtLevel[s])] = i;
					skillList.Add(skillsAtLevel[s]);
				}
			}
		}
		
		// Only four slots exist, so skills after the fourth in collection order are dropped.
		int numSkills = Mathf.Min(skillList.Count, 4);
		
		Transform skillsPanel = this.transform.FindChild("Panel");
		// Every slot starts hidden so rows left over from an earlier call do not stay visible.
		skillsPanel.FindChild("Skill1").gameObject.SetActive(false);
		skillsPanel.FindChild("Skill2").gameObject.SetActive(false);
		skillsPanel.FindChild("Skill3").gameObject.SetActive(false);
		skillsPanel.FindChild("Skill4").gameObject.SetActive(false);
		skillsPanel.FindChild("Trait").gameObject.SetActive(false);
		
		List<string> skillNames = new List<string>();
		List<string> skillIconNames = new List<string>();
		int numUsedSkills = 0;
		for (int i=0;i<numSkills;i++) {
			int lvl = (int)skillLvls[keyForSkill(skillList[i])];
			string skillDisplay = Managers.Card.getSkillDisplay(cardID, skillList[i].SkillID, lvl, true);
			if (skillDisplay == string.Empty) {
				skillDisplay = "Unknown Skill";
			}
			skillNames.Add(skillDisplay);
			skillIconNames.Add( Managers.Card.getSkillIcon(skillList[i].SkillID) );
		}
		
		for (int i=1;i<=numSkills;i++) {
			Transform skillTransform = skillsPanel.FindChild("Skill" + i);
			if (skillIconNames[i-1] != string.Empty) {
				skillTransform.FindChild("Icon").GetComponent<UnityEngine.UI.Image>().sprite = Managers.Sprite.getSpriteByName(skillIconNames[i-1]);
			}
			
			int lvl = (int)skillLvls[keyForSkill(skillList[i-1])];
			// Collection started at level, so lvl is never below it. This branch therefore holds
			// only for skills present at the given level itself.
			if (level >= lvl) {
				skillTransform.gameObject.SetActive(true);
				numUsedSkills++;
				skillTransform.FindChild("Text").GetComponent<Text>().text = skillNames[i-1];
				skillTransform.FindChild("Text").GetComponent<Text>().color = new Color(0, 0, 0, 1);
				skillTransform.FindChild("Lock").gameObject.SetActive(false);
			} else if (showLocked) {
				skillTransform.gameObject.SetActive(true);
				numUsedSkills++;
				skillTransform.FindChild("Text").GetComponent<Text>().text = skillNames[i-1] + " (lvl. " + lvl + ")";
				skillTransform.FindChild("Text").GetComponent<Text>().color = new Color(0.5f, 0.5f, 0.5f, 1);
				skillTransform.FindChild("Lock").gameObject.SetActive(true);
			}
		}
		
		if (trait != string.Empty) {
			Transform traitTransform = skillsPanel.FindChild("Trait");
			traitTransform.gameObject.SetActive(true);
			numUsedSkills++;
			traitTransform.FindChild("Text").GetComponent<Text>().text = trait;
			string skillIcon = Managers.Card.GetTraitByID(trait).Icon;
			if (skillIcon != string.Empty) {
				traitTransform.FindChild("Icon").GetComponent<UnityEngine.UI.Image>().sprite = Managers.Sprite.getSpriteByName(skillIcon);
			} else {
				traitTransform.FindChild("Icon").GetComponent<UnityEngine.UI.Image>().sprite = Managers.Sprite.getSpriteByName("placeholderSkillIcon");
			}
		}
		
		// Height is 20 plus 40 per visible row, trait included; three skills and a trait give 20 +
		// 40*4 = 180.
		this.transform.GetComponent<RectTransform>().sizeDelta = new Vector3(this.transform.GetComponent<RectTransform>().sizeDelta.x, 20 + 40*numUsedSkills);
		
		// The panel stays hidden when no row is shown, unless showTitle asks for it anyway.
		skillsPanel.gameObject.SetActive(numUsedSkills > 0 || showTitle);
	}
	
	/// <summary>
	/// Skills are told apart by SkillID together with X, so the same SkillID with a different X
	/// becomes a separate row.
	/// </summary>
	private string keyForSkill(ServiceSkillData skill) {
		return skill.SkillID + "_" + skill.X;
	}
}
