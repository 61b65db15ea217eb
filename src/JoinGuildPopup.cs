/*
 * Lets a player without a guild browse recruiting guilds, search for guilds, accept or reject
 * invites, and join a guild, with tabs for guilds, events and perks. Init puts the guild list into
 * a loading state and clears recruitingGuildsLoaded. OnAfterShow then fetches recruiting guilds
 * once per Init, and search or clear switch between search results and that list. displayGuilds
 * rebuilds GuildListContainer each time and keeps only the CreateButton entry. A successful join
 * or accepted invite hides the popup and calls the callback given to setOnJoinAction, which OnShow
 * also calls at once if the player already has a guild. Touch is turned off for each guild request
 * and turned back on in its callback.
 */
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using LanviMex.Utils;

public class JoinGuildPopup : Popup {
    public tk2dUIToggleButtonGroup Tabs;
    public GameObject GuildsPanel;
    public GameObject EventsPanel;
    public GameObject PerksPanel;

    public tk2dUIScrollableArea GuildListScroller;
	public tk2dUILayoutContainerSizer GuildListContainer;

    public TMPro.TextMeshPro[] CostTexts;
    public tk2dUITextInput SearchInput;
    public tk2dUIItem ClearButton;
    public GameObject CreateButton;
    public GameObject GuildWarPanel;
    public GameObject GuildSiegePanel;

    public tk2dUIScrollableArea PerkListScroller;
	public tk2dUILayoutContainerSizer PerkListContainer;

    public GameObject GuildInvitePrefab;
    public GameObject GuildEntryPrefab;
    public GameObject GuildPerkEntryPrefab;
    public GameObject GuildDetailsPopupPrefab;
    public GameObject CreateGuildPopupPrefab;

    public GameObject Loading;
    public TMPro.TextMeshPro NoMatchText;
    public GameObject EventTab;

    /// <summary>
    /// Called after the player ends up in a guild; it may be null, so every call site checks it
    /// first.
    /// </summary>
    private System.Action _OnJoinAction;

    /// <summary>
    /// Makes OnAfterShow fetch the list only the first time the popup is shown after Init.
    /// </summary>
    bool recruitingGuildsLoaded = false;

    /// <summary>
    /// Keeps the war panel offset in Init from being added again when the popup is initialised more
    /// than once.
    /// </summary>
    bool guildWarPanelShifted = false;

    public JoinGuildPopup() {
    }
    
    public void Awake() {
        //Create guild perks icons
        for(int i = 0; i < Managers.Guild.GuildBonus.Count; i++)
        {

            // Perk entries already in the container are reused by index, and new ones are created
            // only past ItemCount. With 2 existing entries and 5 bonuses, indices 0 and 1 are
            // reused and 2 to 4 are instantiated and added. Existing entries past the bonus count
            // are left as they are.
            bool reusedPerkEntry = i < PerkListContainer.ItemCount;
            var guildPerkListItem = reusedPerkEntry ? PerkListContainer.layoutItems[i].gameObj : Instantiate(GuildPerkEntryPrefab) as GameObject;
            guildPerkListItem.name = "GuildPerk" + i;
            guildPerkListItem.SetActive(true);
            var perkEntry = guildPerkListItem.GetComponent<GuildPerkEntry>();
            perkEntry.init(Managers.Guild.GuildBonus[i]);
            if (!reusedPerkEntry)
            {
                PerkListContainer.AddLayout(perkEntry.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
            }

        }
        PerkListScroller.ContentLength = PerkListContainer.GetInnerSize().y;

        EventTab.SetActive(Managers.Player.ConfigData.GuildIslandEnabled);
    }

    public override void OnShow()
    {
        base.OnShow();

        if (Managers.Guild.PlayerHasGuild)
        {
            // A player who already has a guild never sees the popup: it is hidden and the join
            // callback runs right away.
            gameObject.SetActive(false);
            Hide();
            if (_OnJoinAction != null)
            {
                _OnJoinAction();
            }
        }

        if (Managers.Tutorial.IsActive)
        {
            // During an active tutorial the events tab (index 1) is opened.
            Tabs.SelectedIndex = 1;
        }
    }

    public override void OnAfterShow()
    {
        base.OnAfterShow();

        if (!recruitingGuildsLoaded)
        {
            loadRecruitingGuilds();
            recruitingGuildsLoaded = true;
        }
        else
        {
            // Already-loaded lists skip the fetch, so touch is enabled here. A fetch enables it in
            // its own callback instead.
            IsTouchEnabled = true;
        }
    }

    public JoinGuildPopup Init()
    {
        base.Init();

        foreach (TMPro.TextMeshPro cost in CostTexts)
        {
            cost.text = Managers.Guild.CreateGuildCost.ToString();
        }

        GuildListScroller.gameObject.SetActive(false);
        Loading.SetActive(true);
        NoMatchText.gameObject.SetActive(false);
        ClearButton.gameObject.SetActive(false);

        SearchInput.Text = "";
        GuildListScroller.Value = 0.0f;

        recruitingGuildsLoaded = false;

        // With sieges disabled, the siege panel is hidden and the war panel is moved 2.3 units
        // along x.
        if (!Managers.Player.ConfigData.SiegeEnabled)
        {
            if (!guildWarPanelShifted)
            {
                GuildWarPanel.transform.localPosition += new Vector3(2.3f, 0f, 0f);
                guildWarPanelShifted = true;
            }
            GuildSiegePanel.SetActive(false);
        }
        return this;
    }

    public void OnTabChange()
    {
        // Indices outside 0 to 2 leave all three panels as they are.
        switch (Tabs.SelectedIndex)
        {
            case 0:
                GuildsPanel.SetActive(true);
                EventsPanel.SetActive(false);
                PerksPanel.SetActive(false);
                break;

            case 1:
                EventsPanel.SetActive(true);
                GuildsPanel.SetActive(false);
                PerksPanel.SetActive(false);
                break;

            case 2:
                PerksPanel.SetActive(true);
                GuildsPanel.SetActive(false);
                EventsPanel.SetActive(false);
                break;
        }
    }

    public void setOnJoinAction(System.Action callback)
    {
        _OnJoinAction = callback;
    }

    public void ShowCreateGuildPopup() {
        if ((Managers.Player.Level < Managers.Guild.CreateGuildLevelReq))
        {
            string levelReqMessage = LocalizationUtil.getLocalizedString("Messages/Guild Level Req Message", "");
			// The required level is substituted into the localized message, and no create popup
			// opens.
			string message = string.Format(levelReqMessage, Managers.Guild.CreateGuildLevelReq.ToString());
			Managers.Popup.Message(message);
            return;
        }

        CreateGuildPopup createGuildPopup = Managers.Popup.Load<CreateGuildPopup>(CreateGuildPopupPrefab).Init();
        createGuildPopup.Show();
    }

    public void GoToGuildWar(){
        // The message's callback moves the player to the guilds tab so they can pick a guild.
        Managers.Popup.Message(LocalizationUtil.LocalizeMessage("Join a Guild to participate in Rumbles!", "Join Guild to Rumble Message"), null, (a) => { 
            Tabs.SelectedIndex = 0;
        });
    }

    public void GoToGuildSiege()
    {
        Managers.Popup.Message(LocalizationUtil.LocalizeMessage("Join a Guild to Participate in Sieges", "Siege Requirement"), null, (a) => {
            Tabs.SelectedIndex = 0;
        });
    }

    void OnSearchClick() {
        // Trimming means whitespace-only input counts as empty and reloads the recruiting list.
        string search = SearchInput.Text.Trim();

        if (search.Length > 0) {
            ClearButton.gameObject.SetActive (true);
            searchGuilds(search);
        }
        else {
            ClearButton.gameObject.SetActive (false);
            loadRecruitingGuilds();
        }
    }
    void OnClearClick() {
        SearchInput.Text = "";
        ClearButton.gameObject.SetActive (false);
        loadRecruitingGuilds();
    }
	
    void ShowGuildDetailsPopup(int guildID) {
        GuildDetailsPopup guildDetailsPopup = Managers.Popup.Load<GuildDetailsPopup>(GuildDetailsPopupPrefab).Init(guildID);
        guildDetailsPopup.Show();
    }

	void JoinGuild(ServiceGuildData guildData) {
        IsTouchEnabled = false;
        
        Managers.Guild.JoinGuild (guildData.GuildID, response => {
            IsTouchEnabled = true;
            if (response.Response.Result)
			{
                Hide();

                if (_OnJoinAction != null)
                {
                    _OnJoinAction();
                }
                
            }
        });
	}
    
    void AcceptInvite(GuildInvite invite) {
        IsTouchEnabled = false;
        Managers.Guild.AcceptInvite (invite.model.GuildID, response => {
            IsTouchEnabled = true;
            if (response.Response.Result)
			{
                Hide();
                if (_OnJoinAction != null)
                {
                    _OnJoinAction();
                }
                
            }
        });
    }

    void RejectInvite(GuildInvite invite) {       
        // The entry is deactivated, not removed, so the layout has to be refreshed and the scroll
        // length recalculated. The reply to the reject request is ignored.
        invite.gameObject.SetActive(false); // Hide invite until network call is done
        GuildListContainer.ForceRefresh();
        GuildListScroller.ContentLength = GuildListContainer.GetInnerSize().y;
        
        Managers.Guild.RejectInvite (invite.model.GuildID, response => {
            
        });
    }

    void loadRecruitingGuilds () {
        IsTouchEnabled = false;
        
        GuildListScroller.gameObject.SetActive(false);
        Loading.SetActive(true);
        NoMatchText.gameObject.SetActive(false);
        
        Managers.Guild.GetRecruitingGuilds(response =>
        {
            // If the request fails, the list stays hidden and the loading indicator stays on, but
            // touch is still enabled again.
            if (response.Response.Result)
            {
                // Only the recruiting list includes pending invites and the create button; search
                // results show neither.
                displayGuilds(response.Guilds, Managers.Guild.Invites, true);
            }
            IsTouchEnabled = true;
        });
	}

    void searchGuilds(string search) {
        IsTouchEnabled = false;
        
        GuildListScroller.gameObject.SetActive(false);
        Loading.SetActive(true);
        NoMatchText.gameObject.SetActive(false);

        Managers.Guild.SearchGuilds(search, response => {
            if(response.Response.Result)
            {
                displayGuilds(response.Guilds);
            }
            IsTouchEnabled = true;
        });
    }

    void displayGuilds(List<ServiceGuildData> guilds, List<ServiceGuildInviteData> invites = null, bool showCreate = false)
    {
        // Iterates over a copy, because RemoveLayout changes layoutItems during the loop.
        var layoutItems = GuildListContainer.layoutItems.ToList();
        foreach(var layoutItem in layoutItems)
        {
            // The create button is the one permanent entry: it is only shown or hidden, never
            // destroyed.
            if (layoutItem.gameObj == CreateButton)
            {
                layoutItem.gameObj.SetActive(showCreate);
                continue;
            }


            GuildListContainer.RemoveLayout(layoutItem.layout);
            Destroy(layoutItem.gameObj);
        }
        if (invites != null)
        {
            foreach (ServiceGuildInviteData invite in invites)
            {
                GuildInvite guildInviteListItem = Instantiate(GuildInvitePrefab).GetComponent<GuildInvite>();
                guildInviteListItem.init(invite);
                guildInviteListItem.setOnDetailsAction(x => ShowGuildDetailsPopup(x.model.GuildID));
                guildInviteListItem.setOnAcceptAction(AcceptInvite);
                guildInviteListItem.setOnRejectAction(RejectInvite);

                // Each invite is inserted at index 0, so invites appear above everything else in
                // reverse order: invites A, B are listed as B, A.
                GuildListContainer.AddLayoutAtIndex(guildInviteListItem.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem(), 0);
            }
        }
        
        foreach(ServiceGuildData guild in guilds)
        {
            GuildEntry guildListItem = Instantiate(GuildEntryPrefab).GetComponent<GuildEntry>();
            guildListItem.ForceShowGuildType = false;
            guildListItem.init(guild);
            guildListItem.setOnDetailsAction(x => ShowGuildDetailsPopup (x.GuildID));
            guildListItem.setOnJoinAction(JoinGuild);
            
            GuildListContainer.AddLayout(guildListItem.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
        }
        
        GuildListScroller.ContentLength = GuildListContainer.GetInnerSize().y;
        
        Loading.SetActive(false);
        GuildListScroller.gameObject.SetActive(true);
        // The no-match text depends only on the guild count, so it still shows when invites are
        // listed but no guilds were returned.
        NoMatchText.gameObject.SetActive(guilds.Count == 0);
    }
}
