/*
 * Shows one player slot in a siege island view: name, yellow win and loss labels and a leader
 * portrait. It can be filled from a leaderboard record, from the local player's current deck, or
 * from a guild member record. IsPlayer records whether the slot is the local player and tints the
 * name.
 */
using TMPro;
using UnityEngine;


public class GuildSiegeIslandEntryView : MonoBehaviour {
    public tk2dSlicedSprite Frame;
    public TextMeshPro PlayerNameText;
    public TextMeshPro WinText;
    public TextMeshPro LossText;
    public LeaderCardSmall LeaderPortrait;

    private bool _isPlayer;

    public ServiceRankLeaderboardData Rank { get; set; }
    public bool IsPlayer { 
        get { return _isPlayer; }
        set {
            _isPlayer = value;
            PlayerNameText.color = _isPlayer ? Color.yellow : Color.white;
        }
    }
    
	public void initialize(ServiceRankLeaderboardData data, ServiceEventData eventData = null, bool forOpponent = false) {
        if (Frame != null) {
            // Opponent entries use the red frame, all others the blue one.
            Frame.SetSprite(forOpponent ? "btn_red" : "btn_blue");
        }

        PlayerNameText.text = data.Name;
		WinText.color = Color.yellow;
		LossText.color = Color.yellow;

		if( data.Commander != null && data.Commander.UnitId != 0 && LeaderPortrait != null ) {
			LeaderPortrait.Init( Managers.Card.GetCardByID( data.Commander.UnitId ), 1 );
			LeaderPortrait.gameObject.SetActive( true );
		}

        // Writing the field directly clears the player flag without repainting the name colour
        // that the IsPlayer setter would change.
        this.Rank = data;
        _isPlayer = false;
    }

    public void initializeForPlayer(ServiceEventData eventData = null) {
        WinText.color = Color.yellow;
        LossText.color = Color.yellow;

        PlayerNameText.text = Managers.Player.PlayerName;

        //Handle Leader Portrait
        LanviMex.Data.Card commanderCard = Managers.Card.GetCardByID(Managers.Deck.CurrentDeckCommander.CardID);
        if (LeaderPortrait != null) {
            LeaderPortrait.Init(commanderCard, 1);
        }

        IsPlayer = true;
    }

    public void initializeForPlayer(ServiceGuildMemberData eventData = null) {
        // A null member leaves the slot untouched; the name turns yellow for the local player but
        // is not reset to white for others.
        if (eventData != null) {
            PlayerNameText.text = eventData.Name;
            if (eventData.UserID == Managers.Player.UserID) {
                PlayerNameText.color = Color.yellow;
            }

            LanviMex.Data.Card commanderCard = Managers.Card.GetCardByID(eventData.CommanderID);
            if (LeaderPortrait != null) {
                LeaderPortrait.Init(commanderCard, 1);
            }
        }
    }
}
