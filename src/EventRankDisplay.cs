using TMPro;
using UnityEngine;
using LanviMex.Utils;

/// <summary>
/// The player's rank in an event, with the event's rank icon. For guild events it can show the
/// guild's rank within its current match instead.
/// </summary>
public class EventRankDisplay : MonoBehaviour
{
    public AssetPrefab RankIcon;
    public TextMeshPro RankText;

    private ServiceEventData _event;
    private bool _showMatchRank;

    public bool showMatchRank
    {
        get { return _showMatchRank; }
        set
        {
            _showMatchRank = value;
            updateRank();
        }
    }

    public void initialize(ServiceEventData eventData)
    {
        _event = eventData;
        if (_event.RankAsset != null)
        {
            RankIcon.LoadAsset(_event.RankAsset, "Prefabs/", "Prefabs/LoadWheel");
        }
        else
        {
            RankIcon.LoadAsset("EventRankIcon", 0, "Prefabs/", "Prefabs/LoadWheel");
        }
        updateRank();
    }

    /// <summary>
    /// Rank 0 means unranked and shows "N/A".
    /// </summary>
    private void updateRank()
    {
        if (_event == null)
        {
            return;
        }
        int rank = _showMatchRank ? _event.GuildMatchRank : _event.Rank;
        RankText.text = (rank == 0) ? LocalizationUtil.LocalizeUI("N/A") : "#" + rank;
    }
}
