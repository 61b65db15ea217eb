/*
 * Arena leaderboard popup with two tabs: tab 0 shows global rankings and the player's own row, and
 * tab 1 shows commander milestones unlocked by PvP level. When the leaderboard is disabled in
 * config, Init hides the rankings tab and selects tab 1. Otherwise it requests rankings, which
 * arrive later in OnRankingsUpdated. Milestones are built at once, and then the selected tab is
 * shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TMPro;

using LanviMex.Data;

public class PvPLeaderboardPopup : Popup {
    public tk2dUIToggleButtonGroup Tabs;

    public GameObject RankingsPanel;

    public GameObject MilestonesPanel;

    public tk2dUIScrollableArea PlayerListScroller;
    public tk2dUILayoutContainerSizer PlayerListContainer;
    public TextMeshPro UnrankedText;
    public PrefabProxy PlayerEntryProxy;

    public tk2dUILayoutContainerSizer MilestonesContainer;
    public tk2dUIScrollableArea MilestonesScroller;

    public GameObject LeaderboardEntryPrefab;
    public GameObject PVPRewardPrefab;
    public GameObject PlatinumUnlockPrefab;
    public GameObject LeaderInfoPopupPrefab;

    public LeaderboardEntryView _playerEntry;
    LeaderInfoPopup _InfoPopup;
    /// <summary>
    /// Loaded on first use and kept on hide, so later taps reuse the same popup.
    /// </summary>
    public LeaderInfoPopup InfoPopup { get { if (_InfoPopup == null) { _InfoPopup = Managers.Popup.Load<LeaderInfoPopup>(LeaderInfoPopupPrefab); _InfoPopup.DontDestroyOnHide = true; } return _InfoPopup; } private set { _InfoPopup = value; } }

    PlayerPvpData UserRank;

    public PvPLeaderboardPopup Init() {
        base.Init();

        // The player's row starts hidden and appears only when rankings arrive.
        _playerEntry = PlayerEntryProxy.LoadPrefab<LeaderboardEntryView>();
        _playerEntry.gameObject.SetActive(false);
        UnrankedText.gameObject.SetActive(false);

        if (Managers.Arena.GetPlatinumRank() != null)
        {
            // Fills the unranked message with the tier before platinum, so a platinum Id of 5
            // gives "4".
            UnrankedText.text = LanviMex.Utils.LocalizationUtil.LocalizeMessage("Finish Rank Message", null).Replace("{0}", (Managers.Arena.GetPlatinumRank().Id - 1).ToString());
        }

        if (Managers.Player.ConfigData.LeaderboardEnabled)
        {
            Managers.Arena.GetGlobalRankings(OnRankingsUpdated);
        }
        else
        {
            // Hides the rankings button and moves the milestones button into its place, leaving
            // only tab 1.
            Tabs.ToggleBtns[0].gameObject.SetActive(false);
            Tabs.ToggleBtns[1].transform.localPosition = Tabs.ToggleBtns[0].transform.localPosition;
            Tabs.SelectedIndex = 1;
        }

        PopulateMilestones();
        OnTabChange();
        return this;
    }

    public void OnTabChange()
    {
        ShowTab(Tabs.SelectedIndex);
    }

    public void ShowTab(int tabIndex) {
        // An inactive button means its tab is hidden, so ShowTab(0) with the leaderboard off does
        // nothing.
        if (!Tabs.ToggleBtns[tabIndex].gameObject.activeSelf) {
            return;
        }

        if (tabIndex != Tabs.SelectedIndex)
        {
            Tabs.SelectedIndex = tabIndex;
        }

        // Indexes other than 0 and 1 leave the panels as they are.
        switch (tabIndex) {
            case 0:
                ShowRankings(true);
                break;
            case 1:
                ShowMilestones();
                break;
        }
    }

    private void HideAllPanels() {
        RankingsPanel.SetActive(false);
        MilestonesPanel.SetActive(false);
    }

    private void ShowRankings(bool showGlobal) {
        HideAllPanels();
        RankingsPanel.SetActive(true);
    }

    private void OnRankingsUpdated(GetRankingsResponse response) {
        // On failure, the player row and unranked text stay hidden, as Init left them.
        if (!response.Response.Result) {
            return;
        }

        // restkit bug when you close the popup while it waits for a response
        if (this == null) {
            return;
        }

        // The player's row shows when the player is platinum or the game has no platinum rank;
        // otherwise the unranked message takes its place.
        if (Managers.Arena.PlayerPvPLevelData.IsPlatinum || Managers.Arena.GetPlatinumRank() == null)
        {
            _playerEntry.gameObject.SetActive(true);
            _playerEntry.initializeForPlayer();
            UnrankedText.gameObject.SetActive(false);
        }
        else
        {
            _playerEntry.gameObject.SetActive(false);
            UnrankedText.gameObject.SetActive(true);
        }

        foreach (ServiceRankLeaderboardData data in response.Rankings) {
            // Rows with rank 0 are left out of the list.
            if (data.Rank == 0) {
                continue;
            }
            LeaderboardEntryView entry = Instantiate(LeaderboardEntryPrefab).GetComponent<LeaderboardEntryView>();
            entry.initialize(data, null, false);
            entry.transform.SetParent(PlayerListContainer.transform, false);
            // Marks the row that belongs to the current user.
            entry.IsPlayer = data.UserId == Managers.Player.UserID;
            PlayerListContainer.AddLayout(entry.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
        }

        // The list is vertical, so its height sets the scroll length.
        PlayerListScroller.ContentLength = PlayerListContainer.GetInnerSize().y;
    }

    private void PopulateMilestones() {
        // Build the map of PVP Rewards
        List<LanviMex.Data.Card> attainableCommanders = Managers.Card.GetAttainableCommanderCards();
        ServicePVPLevelData Platinum = Managers.Arena.GetPlatinumRank();

        // Ascending by PvP level requirement, so commanders needing levels 3, 1 and 2 are listed
        // as 1, 2, 3.
        attainableCommanders = attainableCommanders.OrderBy(x => Managers.Card.GetCommanderUnlockData(x.ID).PVPLevelReq).ToList();
		foreach( LanviMex.Data.Card commander in attainableCommanders )
		{
			ServiceCommanderUnlockData unlockData = Managers.Card.GetCommanderUnlockData(commander.ID);
			// Commanders flagged as rewards get no milestone tile.
			if (unlockData.IsReward) continue;
			LeaderIsland reward = Instantiate(PVPRewardPrefab).GetComponent<LeaderIsland>();

			LanviMex.Utils.ScreenUtil.SetLayer(reward.gameObject, gameObject.layer, true);

			ServiceDeckCommanderData deck = Managers.Deck.GetCommander(commander.ID);
			// With no deck entry for the commander, the tile shows level 1.
			reward.Init(commander, deck ? deck.Level : 1);
			// Locked only when the requirement is above the player's level, so at requirement 5
			// and level 5 the tile is open.
			reward.IsLocked = reward.unlockData.PVPLevelReq > Managers.Arena.PlayerPvPData.Level;
			reward.SetOnClick(() => OnLeaderRewardClicked(reward));
			MilestonesContainer.AddLayout(reward.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
		}

        // The platinum tile is added after all commander tiles and needs children named "Text" and
        // "Lock".
        if (Platinum != null)
        {
            GameObject plat = Instantiate(PlatinumUnlockPrefab);
            plat.SetActive(true);
            // Below the platinum Id, the lock and message show, with {0} replaced by the tier
            // before platinum as in Init.
            if (Managers.Arena.PlayerPvPData.Level < Platinum.Id)
            {
                plat.transform.Find("Text").gameObject.SetActive(true);
                plat.transform.Find("Lock").gameObject.SetActive(true);
                plat.transform.Find("Text").GetComponent<TextMeshPro>().text = LanviMex.Utils.LocalizationUtil.LocalizeMessage("Complete Tier {0} to unlock Secret Fight Club!", "Fight Club Unlock Message").Replace("{0}", (Platinum.Id - 1).ToString());
            }
            else
            {
                plat.transform.Find("Text").gameObject.SetActive(false);
                plat.transform.Find("Lock").gameObject.SetActive(false);
            }

            MilestonesContainer.AddLayout(plat.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
        }

        // The list is horizontal, so its width drives the scroll length.
        MilestonesScroller.ContentLength = MilestonesContainer.GetInnerSize().x - 0.8f;
    }

    private void OnLeaderRewardClicked(LeaderIsland island) {
        // Set on every call because the same popup instance is reused.
        InfoPopup.ShowLevel = true;
        InfoPopup.ShowXPProgress = true;
        InfoPopup.Init(new ServiceCardData(island.model, island.level), island).Show();
    }

    private void ShowMilestones() {
        HideAllPanels();
        MilestonesPanel.SetActive(true);
        AutoScrollToHero();
    }

    private void AutoScrollToHero() {
    }
}
