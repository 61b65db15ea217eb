/*
 * Fills a mission card with the enemy name and the commander's portrait, which is loaded from the
 * card's asset bundle with a placeholder sprite. Two overloads accept either mission model, and
 * only the service-data overload also sets the mastery pips.
 */
using UnityEngine;
using UnityEngine.UI;
using LanviMex.Data;
using TMPro;

public class MissionCardView : MonoBehaviour
{
	public Image Portrait;
	public TextMeshProUGUI NameText;
	public Image[] MasteryPips;

    public int MissionID { get; set; }

	public void InitWithMission(Mission mission)
	{
        MissionID = mission.ID;
		Card card = Managers.Card.GetCardByID(mission.CommanderID);
		CardLevelStats cardStats = Managers.Card.GetCardStats(mission.CommanderID, mission.CommanderLevel);
		Managers.Sprite.LoadSpriteFromBundle(Portrait, card.Picture, card.BundleID, "heroPortraitPlaceholder", null);
		NameText.text = mission.EnemyName;
	}

	public void InitWithMission(ServiceMissionData mission)
	{
        MissionID = mission.MissionID;
		Card card = Managers.Card.GetCardByID(mission.CommanderID);
		CardLevelStats cardStats = Managers.Card.GetCardStats(mission.CommanderID, mission.CommanderLevel);
		Managers.Sprite.LoadSpriteFromBundle(Portrait, card.Picture, card.BundleID, "heroPortraitPlaceholder", null);
		NameText.text = mission.EnemyName;

		for(int i = 0; i < MasteryPips.Length; i++)
		{
            // Pip i is filled only when i + 1 is below Level. So Level 3 fills pips 0 and 1 and
            // leaves the rest empty, while Level 1 or lower leaves every pip empty.
            if (i + 1 >= mission.Level)
				MasteryPips[i].sprite = Managers.Sprite.getSpriteByName("pipEmpty");
			else
				MasteryPips[i].sprite = Managers.Sprite.getSpriteByName("pipFilled");
		}
	}
}
