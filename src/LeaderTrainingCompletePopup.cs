using TMPro;
using LanviMex.Utils;

/// <summary>
/// Shown when a leader finishes training: the leader, and the squad bonuses of the rank before
/// next to those of the rank just reached.
/// </summary>
public class LeaderTrainingCompletePopup : Popup
{
    public LeaderCardSmall Leader;
    public TextMeshPro MessageText;
    public HeroSquadBonus PreviousBonus;
    public HeroSquadBonus NewBonus;

    /// <summary>
    /// commander carries the training rank from before the training ended; the new rank is one
    /// higher.
    /// </summary>
    public LeaderTrainingCompletePopup Init(ServiceDeckCommanderData commander)
    {
        base.Init();

        int newRank = commander.TrainingLevel + 1;
        ServiceHeroTrainingData trainingData = Managers.HeroTraining.GetBoostLevels(commander.CardID);

        Leader.Init(commander.BaseCard, commander.Level);
        MessageText.text = LocalizationUtil.LocalizeMessage("{0} reached Rank {1}!", "Training Complete Message").Replace("{0}", commander.BaseCard.Name).Replace("{1}", newRank.ToString());
        PreviousBonus.Init(commander, trainingData, commander.TrainingLevel);
        NewBonus.Init(commander, trainingData, newRank, true);

        return this;
    }
}
