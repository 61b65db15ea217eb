using TMPro;
using UnityEngine;
using LanviMex.Utils;

/// <summary>
/// One leaderboard row: rank, name, score and either the player's leader or the guild's badge.
/// Rows for the player or the player's own guild are drawn in yellow.
/// </summary>
public class LeaderboardEntryView : MonoBehaviour {
    public tk2dSlicedSprite Frame;
    public TextMeshPro RankText;
    public TextMeshPro NameText;
    public TextMeshPro StatText;
    public AssetPrefab StatIcon;
    public GameObject VictoryIcon;
    public LeaderCardSmall LeaderPortrait;
    public tk2dSprite GuildBadge;

    private bool _isPlayer;

    public ServiceRankLeaderboardData Rank { get; private set; }

    public bool IsPlayer {
        get { return _isPlayer; }
        set {
            _isPlayer = value;
            Color c = _isPlayer ? Color.yellow : Color.white;
            NameText.color = c;
            RankText.color = c;
        }
    }

    /// <summary>
    /// eventData is null for the arena leaderboard, whose score is the rank points. In the guild
    /// wars format a guild's score counts won wars, shown with the victory icon; a siege score is
    /// shown without an icon.
    /// </summary>
    public void initialize(ServiceRankLeaderboardData data, ServiceEventData eventData = null, bool forOpponent = false, bool isGuildSiege = false, int victoryPointFormat = 0) {
        Rank = data;
        if (Frame != null) {
            Frame.SetSprite(forOpponent ? "btn_red" : "btn_blue");
        }

        string score;
        if (eventData == null) {
            score = data.Points.ToString();
        } else {
            score = (data.Stat != string.Empty) ? data.Stat : data.PVPPoints.ToString();
        }
        show(data.Rank, data.Name, score, eventData, isGuildSiege, victoryPointFormat);

        if (LeaderPortrait != null) {
            // A row without a commander keeps its portrait hidden.
            bool hasCommander = data.Commander != null && data.Commander.UnitId != 0;
            LeaderPortrait.gameObject.SetActive(hasCommander);
            if (hasCommander) {
                LeaderPortrait.Init(Managers.Card.GetCardByID(data.Commander.UnitId), 1);
            }
        }
        if (GuildBadge != null) {
            GuildBadge.SetSprite(Managers.Guild.GetIcon(data.GuildIcon).Name);
        }

        IsPlayer = false;
    }

    /// <summary>
    /// The player's own row: the event rank and points, or the arena ones when no event is given.
    /// </summary>
    public void initializeForPlayer(ServiceEventData eventData = null) {
        int rank = (eventData != null) ? eventData.Rank : Managers.Arena.PlayerPvPData.Rank;
        int points = (eventData != null) ? eventData.Points : Managers.Arena.PlayerPvPData.Points;
        show(rank, Managers.Player.PlayerName, points.ToString(), eventData, false, 0);

        if (LeaderPortrait != null) {
            LeaderPortrait.gameObject.SetActive(true);
            LeaderPortrait.Init(Managers.Card.GetCardByID(Managers.Deck.CurrentDeckCommander.CardID), 1);
        }

        IsPlayer = true;
    }

    /// <summary>
    /// The row of the player's guild. A guild war ranks by its own guild rank and points; other
    /// guild events by the event's rank and guild points.
    /// </summary>
    public void initializeForPlayerGuild(ServiceEventData eventData, int victoryPointFormat) {
        ServiceGuildWarData war = eventData.GuildWarData;
        int rank = (war != null) ? war.GuildRank : eventData.Rank;
        int points = (war != null) ? war.GuildPoints : eventData.GuildPoints;
        show(rank, Managers.Guild.Guild.Name, points.ToString(), eventData, false, victoryPointFormat);

        if (GuildBadge != null) {
            GuildBadge.SetSprite(Managers.Guild.GetIcon(Managers.Guild.Guild.Icon).Name);
        }

        IsPlayer = true;
    }

    /// <summary>
    /// Rank 0 means unranked and shows "N/A".
    /// </summary>
    private void show(int rank, string name, string score, ServiceEventData eventData, bool isGuildSiege, int victoryPointFormat) {
        RankText.text = (rank == 0) ? LocalizationUtil.LocalizeUI("N/A") : "#" + rank;
        NameText.text = name;
        StatText.text = score;

        bool victories = victoryPointFormat == (int)ServiceGuildWarData.Format.GUILD_WARS;
        if (VictoryIcon != null) {
            VictoryIcon.SetActive(victories);
        }
        if (StatIcon != null) {
            // Arena rows have no event, so no points icon.
            StatIcon.gameObject.SetActive(eventData != null && !victories && !isGuildSiege);
            if (StatIcon.gameObject.activeSelf) {
                if (eventData.PointsAsset != null) {
                    StatIcon.LoadAsset(eventData.PointsAsset, "Prefabs/", "Prefabs/LoadWheel");
                } else {
                    StatIcon.LoadAsset("EventPointsIcon", 0, "Prefabs/", "Prefabs/LoadWheel");
                }
            }
        }
    }
}
