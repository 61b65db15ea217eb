using LanviMex;
using LanviMex.Data;
using TMPro;
using UnityEngine;

/// <summary>
/// Shows one hero squad commander: its leader island, training-rank pips and squad bonus frame, and
/// optional notification badges. Init binds the commander. InTraining switches the leader into a
/// fight pose by re-initialising the island, and the Show methods toggle badges.
/// </summary>
public class HeroSquadSlot : MonoBehaviour
{
  public LeaderIsland Leader;
  public HeroSquadTrainingLevel TrainingLevel;
  public HeroSquadBonus SquadBonus;

  public GameObject UpgradeAvailableNotification;
  public GameObject TrainingCompleteNotification;
  public GameObject TrainingInProgress;

  private bool _inTraining;

  public ServiceDeckCommanderData model { get; private set; }

  // use when drilling in
  public bool InTraining
  {
    get { return _inTraining; }
    set
    {
      // Setting the same value does nothing, so the leader isn't re-initialised needlessly.
      if (value == _inTraining) { return; }
      _inTraining = value;
      Leader.ShowFightPose = _inTraining;
      if (model != null)
      {
        // Re-initialises the leader so the new pose takes effect, keeping the island it already
        // has.
        Leader.Init(Managers.Card.GetCardByID(model.CardID), model.Level, Leader.island);
      }
    }
  }

  public void Init(ServiceDeckCommanderData commander, int i = 0)
  {
    // Sets the backing field directly instead of the property, since the Leader.Init below already
    // applies the pose.
    _inTraining = false;
    Leader.ShowFightPose = _inTraining;

    model = commander;
    Leader.Init(Managers.Card.GetCardByID(model.CardID), model.Level, i);

    Leader.IsLocked = !model.IsUnlocked;

    // Pips and bonus are visible only for an unlocked commander whose leader island is active.
    // They are still initialised either way.
    TrainingLevel.gameObject.SetActive(Leader.gameObject.activeSelf && model.IsUnlocked);
    SquadBonus.gameObject.SetActive(Leader.gameObject.activeSelf && model.IsUnlocked);

    TrainingLevel.Init(model.TrainingLevel);
    SquadBonus.Init(model, Managers.HeroTraining.GetBoostLevels(model.CardID), model.TrainingLevel);
  }

  public void SetOnClick(System.Action callback)
  {
    Leader.SetOnClick(callback);
  }

  public void OnClick()
  {
    Leader.OnClick();
  }

  public void ShowUpgradeAvailableNotification(bool upgradeAvailable)
  {
    if (UpgradeAvailableNotification != null)
    {
      UpgradeAvailableNotification.SetActive(upgradeAvailable);
    }
  }

  public void ShowTrainingCompleteNotification(bool trainingComplete)
  {
      if (TrainingCompleteNotification != null)
      {
          TrainingCompleteNotification.SetActive(trainingComplete);
      }
  }

  public void ShowTrainingInProgress(bool trainingInProgress)
  {
      if (TrainingInProgress != null)
      {
          TrainingInProgress.SetActive(trainingInProgress);

          // Pips and their frame are hidden while training runs. Nothing changes when no
          // in-progress object is assigned.
          TrainingLevel.PipsFrame.enabled = !trainingInProgress;
          TrainingLevel.PipsContainer.SetActive(!trainingInProgress);
      }
  }
}
