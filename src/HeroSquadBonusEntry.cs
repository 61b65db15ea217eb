/*
 * Sets up one entry from a commander, showing its leader card at the commander's level beside a
 * single training bonus row.
 */
using LanviMex;
using LanviMex.Data;
using TMPro;
using UnityEngine;

public class HeroSquadBonusEntry : MonoBehaviour
{
  public LeaderCardSmall Leader;
  public HeroSquadBonusRow Bonus;

  public void Init(ServiceDeckCommanderData commander, ServiceHeroTrainingBoostLevelData bonus)
  {
    Leader.Init(Managers.Card.GetCardByID(commander.CardID), commander.Level);
    Bonus.Init(bonus);
  }
}
