using UnityEngine;
using TMPro;
using LanviMex.Utils;

/// <summary>
/// The battle rewards of a challenge at the level the player has chosen: the points for a win and
/// the item prize with its quantity.
/// </summary>
public class ChallengeRewardDisplay : MonoBehaviour
{
    public GameObject PointsDisplay;
    public AssetPrefab PointsIconAsset;
    public TextMeshPro PointsQuantityText;
    public GameObject ItemDisplay;
    public AssetPrefab ItemIconAsset;
    public TextMeshPro ItemQuantityText;

    private ServiceEventData model;

    private void OnEnable()
    {
        Messenger.AddListener("EVENTS_UPDATED", UpdateLevel);
    }

    private void OnDisable()
    {
        Messenger.RemoveListener("EVENTS_UPDATED", UpdateLevel);
    }

    public void initialize(ServiceEventData data)
    {
        model = data;

        PointsDisplay.SetActive(model.PointsRewardAsset != null);
        if (model.PointsRewardAsset != null)
        {
            PointsIconAsset.LoadAsset(model.PointsRewardAsset, "Prefabs/", "Prefabs/LoadWheel");
        }

        UpdateLevel();
    }

    /// <summary>
    /// The level is the one EventInfoPopup keeps under "ChallengeLevel_" + event ID, where 0 means
    /// the highest level reached. Levels past the reward list use its last entry.
    /// </summary>
    public void UpdateLevel()
    {
        if (model == null)
        {
            return;
        }

        // Re-fetched so quantities follow the latest data after EVENTS_UPDATED.
        model = Managers.Events.GetEvent(model.EventID);
        if (model.ChallengeData == null || model.ChallengeData.BattleRewardLevels.Count == 0)
        {
            return;
        }

        int level = PlayerPrefs.GetInt("ChallengeLevel_" + model.EventID, 0);
        if (level == 0)
        {
            level = model.ChallengeData.Level;
        }
        int index = Mathf.Clamp(level - 1, 0, model.ChallengeData.BattleRewardLevels.Count - 1);
        ServiceChallengeRewardLevelData reward = model.ChallengeData.BattleRewardLevels[index];

        // Events without rankings count levels, not points.
        string points = "+" + reward.WinPoints;
        PointsQuantityText.text = !model.HasRankings ? LocalizationUtil.LocalizeUI("Level") + points : points;

        ServiceItemData rewardItem = (reward.ItemID != 0) ? Managers.Items.GetItem(reward.ItemID) : null;
        ItemDisplay.SetActive(rewardItem != null);
        if (rewardItem != null)
        {
            ItemIconAsset.LoadAsset(rewardItem.AssetPrefab, "Prefabs/", "Prefabs/LoadWheel");
            ItemQuantityText.text = "x" + reward.ItemQuantity;
        }
    }
}
