/*
 * Keeps the HUD's name, level and XP bar in step with player data and shows the current deck
 * commander's HUD portrait. Start draws both without animation. After that, PLAYER_DATA_UPDATED
 * animates the XP bar and DECK_UPDATED reloads the portrait. Tapping runs a supplied callback or,
 * by default, opens the player profile popup.
 */
using TMPro;
using UnityEngine;
using LanviMex.Data;
using System;
using LanviMex;

public class PlayerHUD : MonoBehaviour
{
    public TextMeshPro NameText;
    public tk2dSprite Portrait;
    public TextMeshPro LevelText;
    public XPProgressBar ProgressBar;
    public GameObject PlayerProfilePrefab;

    Action _OnTap;

    void Awake()
	{
		Messenger.AddListener("PLAYER_DATA_UPDATED", updatePlayerHUD);
		Messenger.AddListener("DECK_UPDATED", updateLeaderPortrait);
    }
	
	void OnDestroy()
	{
		Messenger.RemoveListener("PLAYER_DATA_UPDATED", updatePlayerHUD);
		Messenger.RemoveListener("DECK_UPDATED", updateLeaderPortrait);
	}

    void Start()
    {
        updatePlayerHUD(false);
        updateLeaderPortrait();
    }

    /// <summary>
    /// Replaces the default tap behavior; passing null brings back the profile popup.
    /// </summary>
    public void SetOnTap(Action onTap)
    {
        _OnTap = onTap;
    }

    public void OnTap()
    {
        if(_OnTap != null)
        {
            _OnTap();
        }
        else
        {
            Managers.Popup.Load<PlayerProfilePopup>(PlayerProfilePrefab).Init().Show();
        }
    }

	/// <summary>
	/// Parameterless form used by the message listener, which always asks for animation.
	/// </summary>
	void updatePlayerHUD()
	{
		updatePlayerHUD(true);
	}

	void updatePlayerHUD(bool animate)
	{
		NameText.text = Managers.Player.PlayerName;
		// Coroutines need an active object, so when the HUD is hidden or not animating, the values
		// are set directly.
		if(gameObject.activeInHierarchy && animate)
		{
			StartCoroutine(ProgressBar.ValueTo(Managers.Player.Level, Managers.Player.XP));
		}
		else
		{
			ProgressBar.Level = Managers.Player.Level;
			ProgressBar.XP = Managers.Player.XP;
		}
	}

	void updateLeaderPortrait()
    {
		Card card = Managers.Card.GetCardByID(Managers.Deck.CurrentDeckCommander.CardID);
        Managers.Sprite.LoadSprite(Portrait, card.LeaderPictureHUD, card.BundleID);
    }
}
