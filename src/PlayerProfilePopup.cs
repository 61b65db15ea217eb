/*
 * Shows a profile for either the local player or another user. Init picks the data source: local
 * data comes from the managers and is shown at once, while remote data arrives through an
 * asynchronous GetPlayerProfile callback. In both cases the loading indicator stays up until
 * OnPlayerUpdate fills the content. For the local player, the leader card opens a leader-select
 * popup, and it is refreshed whenever a DECK_UPDATED message arrives.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using LanviMex;
using LanviMex.Data;
using LanviMex.Utils;

public class PlayerProfilePopup : Popup {
	
	public GameObject Loading;
	public GameObject Content;
	public TMPro.TextMeshPro PlayerName;
	public TMPro.TextMeshPro LevelText;
	public XPProgressBar LevelProgressBar;
	public tk2dSprite[] TopSkills;
	public TMPro.TextMeshPro PvPWinsText;
	public PvPXPProgressBar PvPXPProgressBar;
	public TMPro.TextMeshPro CombosDiscoveredText;
	public TMPro.TextMeshPro CardsCollectedText;
	public GameObject CardArchiveButton;
	public TMPro.TextMeshPro PlayerIdText;
	
	public LeaderCard PlayerLeader;
	
	public GameObject GuildInfo;
	
	public List<TMPro.TextMeshPro> RarityCountTexts;
	
	public GameObject CardArchivePopupPrefab;
	
	private ServiceUserData _userData;
	private PlayerPvpData _pvpData;
	private ServiceCardData _commanderData;
	private ServiceGuildData _guildData;
	
	bool IsPlayer;
	
	/// <summary>
	/// Created once, after the first show, and kept across hides; OnDestroy destroys it with this
	/// popup.
	/// </summary>
	private LeaderSelectPopup _leaderSelectPopup;
	
	private void Awake()
	{
		Messenger.AddListener("DECK_UPDATED", updateLeaderCard);
	}
	
	private void OnDestroy()
	{
		Messenger.RemoveListener("DECK_UPDATED", updateLeaderCard);
		if (_leaderSelectPopup != null)
		{
			Destroy(_leaderSelectPopup.gameObject);
		}
	}
	
	public PlayerProfilePopup Init(int UserID = 0)
	{
		base.Init();
		
		// A UserID of 0, the default, means the local player.
		IsPlayer = UserID == 0 || UserID == Managers.Player.UserID;
		
		Loading.SetActive(true);
		Content.SetActive(false);
		
		if (IsPlayer)
		{
			// The text sits further left here than for other users (0.9 against 1.4), since only
			// the local player's view shows the card archive button.
			CardsCollectedText.transform.localPosition = new Vector3(0.9f, CardsCollectedText.transform.localPosition.y, CardsCollectedText.transform.localPosition.z);
			CardArchiveButton.SetActive(true);
			_userData = Managers.Player.UserData;
			_pvpData = Managers.Arena.PlayerPvPData;
			_commanderData = Managers.Deck.CurrentDeckCommander;
			_guildData = Managers.Guild.Guild;
			OnPlayerUpdate();
		}
		else
		{
			Managers.Player.GetPlayerProfile(UserID, delegate(GetUserProfileResponse x)
			                                 {
				CardsCollectedText.transform.localPosition = new Vector3(1.4f, CardsCollectedText.transform.localPosition.y, CardsCollectedText.transform.localPosition.z);
				CardArchiveButton.SetActive(false);
				// On a failed result nothing else changes, so the loading indicator stays visible
				// and the content stays hidden.
				if (x.Response.Result)
				{
					_userData = x.UserData;
					_pvpData = x.PVPData;
					_commanderData = x.CommanderData;
					_guildData = x.GuildData;
					OnPlayerUpdate();
				}
			});
		}
		
		return this;
	}
	
	public override void OnShow()
	{
		base.OnShow();
		if (IsPlayer)
		{
			updateLeaderCard();
		}
	}
	
	public override void OnAfterShow()
	{
		base.OnAfterShow();
		// DontDestroyOnHide lets the same leader-select popup be shown again from the leader card.
		if (_leaderSelectPopup == null)
		{
			_leaderSelectPopup = Managers.Popup.Load<LeaderSelectPopup>().Init();
			_leaderSelectPopup.DontDestroyOnHide = true;
		}
	}
	
	private void OnPlayerUpdate() {
		Loading.SetActive(false);
		Content.SetActive(true);
		
		PlayerName.text = _userData.Name;
		LevelProgressBar.Level = _userData.Level;
		LevelProgressBar.XP = _userData.XP;

		PvPWinsText.text = _pvpData.WinCount.ToString();
		PvPXPProgressBar.Init(_pvpData.Level, _pvpData.Points);

		CombosDiscoveredText.text = _userData.DiscoveredCombos.ToString();
		CardsCollectedText.text = _userData.DiscoveredCards.ToString();

		// Fills one icon per top skill, up to the number of slots; slots beyond the user's skill
		// count have their parent hidden. For example, with 2 skills and 3 slots, only the first
		// two show.
		for (int i = 0; i < TopSkills.Length; i++)
		{
			if (i < _userData.TopDeckSkills.Count)
			{
				// Each entry's Key is the value passed to getSkillIcon.
				Managers.Sprite.LoadSprite<tk2dSprite>(TopSkills[i], Managers.Card.getSkillIcon(_userData.TopDeckSkills.ElementAt(i).Key), 1);
				TopSkills[i].transform.parent.gameObject.SetActive(true);
			}
			else
			{
				TopSkills[i].transform.parent.gameObject.SetActive(false);
			}
		}
		
		// Replaces the plain counts set above with found/total text, such as 12/80.
		CombosDiscoveredText.text = _userData.DiscoveredCombos + "/" + Managers.Card.ComboCardCount;
		CardsCollectedText.text = _userData.DiscoveredCards.ToString() + "/" + Managers.Card.RegularCardCount;
		
		// Only the local player's leader is clickable and opens the select popup. Other users'
		// leaders come from the fetched commander data and have no click action.
		if (IsPlayer == true)
		{
			PlayerLeader.Init(Managers.Deck.CurrentDeckCommander.BaseCard, Managers.Deck.CurrentDeckCommander.Level);
			PlayerLeader.SetOnClick(() => ShowLeaderSelectPopup());
		}
		else
		{
			PlayerLeader.Init(_commanderData.BaseCard, _commanderData.Level);
			PlayerLeader.SetOnClick(null);
		}
		
		// Rarity keys start at 1, so entry 0 shows rarity 1; a rarity missing from the dictionary
		// shows 0.
		for (int i = 0; i < RarityCountTexts.Count; i++)
		{
			int rarityCount = 0;
			_userData.CardsByRarity.TryGetValue(i + 1, out rarityCount);
			RarityCountTexts[i].text = rarityCount.ToString();
		}

		PlayerIdText.text = LocalizationUtil.getLocalizedString("UI Text/Player ID:", string.Empty) + " " + _userData.UserID;

		if (_guildData == null)
		{
			GuildInfo.SetActive(false);
		}
		else
		{
			GuildInfo.SetActive(true);
			GuildInfo.transform.Find("Text").GetComponent<TMPro.TextMeshPro>().text = _guildData.Name;
			GuildInfo.transform.Find("Badge").GetComponent<tk2dSprite>().SetSprite(Managers.Guild.GetIcon(_guildData.Icon).Name);
		}
	}
	
	public void ShowLeaderSelectPopup()
	{
		_leaderSelectPopup.Show();
	}
	
	private void updateLeaderCard()
	{
		// Reads the current deck commander again, so the card shown matches the latest deck after
		// DECK_UPDATED.
		ServiceDeckCommanderData commander = Managers.Deck.CurrentDeckCommander;
		LanviMex.Data.Card card = Managers.Card.GetCardByID(commander.CardID);
		PlayerLeader.Init(card, commander.Level);
	}
	
	public void OnGuildClick()
	{
		// Users without a guild have null guild data, and the click does nothing for them.
		if (_guildData != null)
		{
			Managers.Popup.Load<GuildDetailsPopup>().Init(_guildData.GuildID).Show();
		}
	}
	
	public void ShowCardArchive()
	{
		Managers.Popup.Load<CardArchivePopup>(CardArchivePopupPrefab).Init().Show();
	}
	
	public void ShowComboArchive()
	{
		Managers.Popup.Load<CardArchivePopup>(CardArchivePopupPrefab).Init(1).Show();
	}
}
