/*
 * Drives the guild management popup, in which tabs switch between five panels: events, an overview
 * with the member list, perks, the activity feed and leader-only settings. Every panel is rebuilt
 * from Managers.Guild by OnGuildUpdate, which runs when the popup is shown or when the
 * MY_GUILD_UPDATED message fires. Init hides the content behind a load wheel and requests a guild
 * refresh. The three lists are filled by coroutines that reuse pooled entry objects. Member
 * actions, leaving and saving settings send asynchronous requests and turn touch off while those
 * requests are pending.
 */
using System.Collections;
using System.Collections.Generic;
using LanviMex.Utils;
using UnityEngine;

public class GuildPopup : Popup {
	public tk2dUIToggleButtonGroup Tabs;

	public GameObject EventsPanel;
	public GuildEntry EventsGuildInfo;

	public GameObject GuildWarPanel;
	public GameObject GuildSiegePanel;

	public GameObject OverviewPanel;
	public GuildEntry GuildInfo;
	public tk2dUIItem InviteButton;
	public GuildChatButton ChatButton;
	public tk2dUIItem LeaveButton;
	public tk2dUIScrollableArea MemberListScroller;
	public tk2dUILayoutContainerSizer MemberListContainer;

	public GameObject PerksPanel;
	public GuildEntry PerksGuildInfo;
	public tk2dUILayoutContainerSizer PerkListContainer;
	public tk2dUIScrollableArea PerkListScroller;

	public GameObject ActivityPanel;
	public tk2dUILayoutContainerSizer ActivityListContainer;
	public tk2dUIScrollableArea ActivityListScroller;

	public GameObject SettingsTab;
	public GameObject SettingsPanel;
	public tk2dUITextInput GuildNameInputField;
	public TMPro.TextMeshPro GuildNameText;
	public tk2dUITextInput GreetingInputField;
	public tk2dUIToggleButtonGroup GuildType;
	public PVPTierBar MinRankPanel;
	public tk2dUIItem MinRankLeftButton;
	public tk2dUIItem MinRankRightButton;

	public tk2dSprite SelectedBadge;
	public GameObject BadgePrefab;
	public tk2dUIToggleButtonGroup BadgeToggleGroup;
	public tk2dUIScrollableArea BadgeScrollArea;

	public GameObject LoadWheel;
	public GameObject GuildPerkEntryPrefab;
	public GameObject GuildMemberEntryPrefab;
	public GameObject GuildActivityEntryPrefab;
	public GameObject InviteToGuildPopupPrefab;
	public GameObject CallToActionPopupPrefab;
	/// <summary>
	/// Minimum member rank being edited on the settings panel; the arrow handlers keep it in
	/// 0..Managers.Arena.RankData.Count, and SaveSettings sends it.
	/// </summary>
	int minRank;

	/// <summary>
	/// Runs once per instance, so the badge buttons and the guild update listener exist before
	/// Init; OnDestroy removes the listener.
	/// </summary>
	void Awake() {
		var badgeBtns = new tk2dUIToggleButton[Managers.Guild.GuildIcons.Count];

		for (int i = 0; i < badgeBtns.Length; i++) {
			var icon = Managers.Guild.GuildIcons[i];
			var btn = ((GameObject)Object.Instantiate(BadgePrefab)).GetComponent<tk2dUIToggleButton>();
			btn.gameObject.SetActive(true);
			badgeBtns[i] = btn;
			btn.transform.SetParent(BadgeScrollArea.contentContainer.transform, true);
			// Badges sit in a grid of 7 columns, 0.9 units apart, starting at (-2.7, -0.6); for
			// example icon 9 is in column 2, row 1, at (-0.9, -1.5).
			btn.transform.localPosition = new Vector3(-2.7f + (.9f * (i % 7)), -0.6f - (((int)(i / 7)) * .9f), 0f);
			btn.transform.Find("On").Find("Badge").GetComponent<tk2dSprite>().SetSprite(icon.Name);
			btn.transform.Find("Off").Find("Badge").GetComponent<tk2dSprite>().SetSprite(icon.Name);
		}

		// Adds 0.9 per full row of seven to a base of 1.2; with 15 icons, 15/7 = 2 gives 1.2 + 1.8
		// = 3.0.
		BadgeScrollArea.ContentLength = 1.2f + ((int)(badgeBtns.Length / 7)) * .9f;
		BadgeToggleGroup.AddNewToggleButtons(badgeBtns);
		ChatButton.SetOnAction(ShowGuildChatPopup);

		Messenger.AddListener("MY_GUILD_UPDATED", OnGuildUpdate);
	}

	/// <summary>
	/// Prepares the popup for a fresh guild fetch: tabs and event panels are adjusted to the config
	/// flags, all panels are hidden, touch is turned off and the load wheel shows until
	/// OnGuildUpdate replaces it.
	/// </summary>
	public GuildPopup Init() {
		base.Init();
		// Without the guild island, the first (events) tab is hidden, each later tab moves 1.86
		// units left to close the gap, and Overview at index 1 becomes the starting tab.
		if (!Managers.Player.ConfigData.GuildIslandEnabled) {
			int i = 0;
			foreach (var btn in Tabs.ToggleBtns) {
				if (i == 0) {
					btn.gameObject.SetActive(false);
				} else {
					btn.transform.localPosition -= new Vector3(1.86f, 0f, 0f);
				}
				i++;
			}
			Tabs.SelectedIndex = 1;
		}
		// Without sieges, the war panel shifts 2.3 units right into the space left by the hidden
		// siege panel.
		if (!Managers.Player.ConfigData.SiegeEnabled) {
			GuildWarPanel.transform.localPosition += new Vector3(2.3f, 0f, 0f);
			GuildSiegePanel.SetActive(false);
		}
		Tabs.SelectedIndex = Managers.Player.ConfigData.GuildIslandEnabled ? 0 : 1;
		LoadWheel.SetActive(true);
		HideAllPanels();
		IsTouchEnabled = false;
		// No callback is passed, so the screen is filled only when OnGuildUpdate runs, either from
		// the MY_GUILD_UPDATED listener or from OnShow.
		Managers.Guild.UpdateGuild(null);
		return this;
	}

	/// <summary>
	/// Fills the panels from the guild data held at show time; if none is held, OnGuildUpdate hides
	/// the popup again.
	/// </summary>
	public override void OnShow() {
		base.OnShow();
		OnGuildUpdate();
	}

	void OnDestroy() {
		Messenger.RemoveListener("MY_GUILD_UPDATED", OnGuildUpdate);
	}

	/// <summary>
	/// A null guild means the player is not in one: a visible popup tells them they were removed,
	/// and the popup is hidden either way.
	/// </summary>
	public void OnGuildUpdate() {
		if (Managers.Guild.Guild == null) {
			if (IsVisible) {
				Managers.Popup.Message(LocalizationUtil.LocalizeMessage("You are no longer a member of this guild.", "Kicked from guild"));
			}
			Hide();
			return;
		}

		LoadWheel.SetActive(false);
		// Reapplying the current tab replaces the load wheel with exactly one visible panel.
		OnTabChange();
		SettingsTab.SetActive(Managers.Guild.PlayerIsLeader);

		EventsGuildInfo.init(Managers.Guild.Guild);
		GuildInfo.init(Managers.Guild.Guild);
		PerksGuildInfo.init(Managers.Guild.Guild);

		// Stopping popup coroutines first keeps fills started by an earlier update from writing
		// into the same containers alongside the new ones.
		Managers.Popup.StopAllPopupCoroutines();
		Managers.Popup.StartPopupCoroutine(PopulateMembers());
		Managers.Popup.StartPopupCoroutine(PopulatePerks());
		Managers.Popup.StartPopupCoroutine(PopulateFeed());

		bool isLeaderOrOfficer = Managers.Guild.PlayerIsLeader || Managers.Guild.PlayerIsOfficer;
		// The invite button needs leader or officer rights and a recruitment status other than 2.
		InviteButton.gameObject.SetActive(isLeaderOrOfficer && Managers.Guild.Guild.RecruitmentStatus != 2);

		GuildNameText.text = Managers.Guild.Guild.Name;
		// Statuses 0, 1 and 2 map to the same toggle index; any other value leaves the previous
		// selection in place.
		switch (Managers.Guild.Guild.RecruitmentStatus) {
			case 0:
				GuildType.SelectedIndex = 0;
				break;
			case 1:
				GuildType.SelectedIndex = 1;
				break;
			case 2:
				GuildType.SelectedIndex = 2;
				break;
		}
		GreetingInputField.Text = Managers.Guild.Guild.Message;
		// FindIndex gives the position of the icon whose IconId matches the guild's icon;
		// OnBadgeSelect then copies that button's sprite into the preview.
		BadgeToggleGroup.SelectedIndex = Managers.Guild.GuildIcons.FindIndex(x => x.IconId == Managers.Guild.Guild.Icon);
		OnBadgeSelect();
		minRank = Managers.Guild.Guild.MinMemberRank;
		UpdateMinRankDisplay();

		MemberListScroller.Value = 0f;
		PerkListScroller.Value = 0f;
		ActivityListScroller.Value = 0f;
	}

	/// <summary>
	/// Shows one entry per member, reusing pooled layout items by index and instantiating new ones
	/// only when the list outgrows the pool. Every child is hidden first, so with a pool of 5,
	/// eight members reuse 5 and create 3, while three members reuse 3 and leave 2 hidden. Yielding
	/// after each entry spreads the work over frames, and the scroll length is set only after the
	/// last entry.
	/// </summary>
	IEnumerator PopulateMembers() {
		foreach (Transform t in MemberListContainer.transform) {
			t.gameObject.SetActive(false);
		}

		for (int i = 0; i < Managers.Guild.Guild.Members.Count; i++) {
			GameObject go = null;
			if (i < MemberListContainer.ItemCount) {
				go = MemberListContainer.layoutItems[i].gameObj;
			} else {
				go = Object.Instantiate(GuildMemberEntryPrefab) as GameObject;
				MemberListContainer.AddLayout(go.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
			}
			go.SetActive(true);

			var entry = go.GetComponent<GuildMemberEntry>();
			entry.init(Managers.Guild.Guild.Members[i], true);
			// When the leader promotes an officer, the action hands over leadership; in every
			// other case it sends a plain promotion request.
			entry.setOnPromoteAction(delegate(ServiceGuildMemberData memberData) {
				if (Managers.Guild.PlayerIsLeader && Managers.Guild.IsOfficer(memberData)) {
					TransferLeadership(memberData);
				} else {
					PromoteMember(memberData);
				}
			});
			// Demote steps an officer down; for a non-officer it becomes a kick, which asks for
			// confirmation.
			entry.setOnDemoteAction(delegate(ServiceGuildMemberData memberData) {
				if (memberData.IsOfficer) {
					DemoteMember(memberData);
				} else {
					KickMember(memberData);
				}
			});
			entry.setOnChallengeAction(ChallengePlayer);
			yield return null;
		}

		MemberListScroller.ContentLength = MemberListContainer.GetInnerSize().y;
	}

	/// <summary>
	/// Uses the same pooled, frame-by-frame fill as PopulateMembers, with one entry per guild
	/// bonus.
	/// </summary>
	IEnumerator PopulatePerks() {
		foreach (Transform t in PerkListContainer.transform) {
			t.gameObject.SetActive(false);
		}

		for (int i = 0; i < Managers.Guild.GuildBonus.Count; i++) {
			GameObject go = null;
			if (i < PerkListContainer.ItemCount) {
				go = PerkListContainer.layoutItems[i].gameObj;
			} else {
				go = Object.Instantiate(GuildPerkEntryPrefab) as GameObject;
				PerkListContainer.AddLayout(go.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
			}
			go.SetActive(true);

			var entry = go.GetComponent<GuildPerkEntry>();
			entry.init(Managers.Guild.GuildBonus[i]);
			yield return null;
		}

		PerkListScroller.ContentLength = PerkListContainer.GetInnerSize().y;
	}

	/// <summary>
	/// Waits for the guild feed request before filling. If the request failed, feed stays null, a
	/// game update is triggered and the list stays hidden. The feed is reversed before display, so
	/// its last item is shown first.
	/// </summary>
	IEnumerator PopulateFeed() {
		foreach (Transform t in ActivityListContainer.transform) {
			t.gameObject.SetActive(false);
		}

		List<ServiceGuildActivityData> feed = null;
		yield return Managers.Popup.StartCoroutine(Managers.Guild.GetGuildFeed(delegate(GetGuildFeedResponse response) {
			if (response.Response.Result) {
				feed = response.Feed;
			}
		}));

		if (feed == null) {
			Managers.Initialization.UpdateGame();
			yield break;
		}
		feed.Reverse();

		// A destroyed Unity object compares equal to null, so this skips the fill if the container
		// was destroyed during the wait.
		if (ActivityListContainer != null) {
			for (int i = 0; i < feed.Count; i++) {
				GameObject go = null;
				if (i < ActivityListContainer.ItemCount) {
					go = ActivityListContainer.layoutItems[i].gameObj;
				} else {
					go = Object.Instantiate(GuildActivityEntryPrefab) as GameObject;
					ActivityListContainer.AddLayout(go.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
				}
				go.SetActive(true);

				var entry = go.GetComponent<GuildActivityEntry>();
				entry.init(feed[i]);
				yield return null;
			}

			ActivityListScroller.ContentLength = ActivityListContainer.GetInnerSize().y;
		}
	}

	/// <summary>
	/// A leader may leave only when alone in the guild, and nobody may leave during an active
	/// rumble unless the config allows it. Otherwise a confirmation is shown, and the popup hides
	/// once leaving succeeds.
	/// </summary>
	public void OnLeaveGuild() {
		if (Managers.Guild.PlayerIsLeader && Managers.Guild.Guild.MemberCount > 1) {
			string promoteLeaderFirstMessage = LocalizationUtil.getLocalizedString("Messages/Promote Leader Error Message", "You must promote another leader before leaving this guild.");
			Managers.Popup.Message(promoteLeaderFirstMessage);
			return;
		}

		if (Managers.GuildWar.GuildWarActive && !Managers.Player.ConfigData.AllowGuildLeaveDuringRumble) {
			string leaveWarMessage = LocalizationUtil.LocalizeMessage("You cannot leave during a Guild Rumble.", "Guild Leave War Message");
			Managers.Popup.Message(leaveWarMessage);
			return;
		}

		string confirmHeader = LocalizationUtil.getLocalizedString("Messages/Are You Sure?");
		string confirmDescription = LocalizationUtil.getLocalizedString("Messages/Leave Guild Message");
		string confirmButtonTitle = LocalizationUtil.getLocalizedString("UI Text/Leave");
		CallToActionPopup popup = Managers.Popup.Load<CallToActionPopup>(CallToActionPopupPrefab);
		popup.Init(confirmHeader, confirmDescription, confirmButtonTitle);
		popup.setOnAction(delegate(CallToActionPopup x) {
			IsTouchEnabled = false;
			Managers.Guild.LeaveGuild(delegate(LeaveGuildResponse response) {
				// Touch comes back whether or not leaving worked.
				IsTouchEnabled = true;
				if (response.Response.Result) {
					Hide();
				}
			});
		});
		popup.Show();
	}

	/// <summary>
	/// Hides this popup behind the invite popup. DontDestroyOnHide is forced true while this popup
	/// is hidden so the instance survives. When the invite popup hides, the saved value is restored
	/// and this popup is shown again. Sending an invite just hides the invite popup, which triggers
	/// that return.
	/// </summary>
	public void ShowInvitePopup() {
		bool origDontDestroyOnHide = DontDestroyOnHide;
		var popup = (InviteToGuildPopup)Managers.Popup.Load<InviteToGuildPopup>(InviteToGuildPopupPrefab).Init();
		popup.setOnShow(delegate(Popup x) {
			DontDestroyOnHide = true;
			Hide();
		});
		popup.setOnHide(delegate(Popup x) {
			DontDestroyOnHide = origDontDestroyOnHide;
			Show();
		});
		popup.setOnInviteAction(delegate(string playerIdString) {
			popup.Hide();
		});
		popup.Show();
	}

	/// <summary>
	/// The bounds include RankData.Count itself: with 10 ranks, minRank ranges over 0..10, and
	/// decrementing at 0 stays at 0.
	/// </summary>
	public void DecrementMinRank() {
		minRank = Mathf.Clamp(minRank - 1, 0, Managers.Arena.RankData.Count);
		UpdateMinRankDisplay();
	}

	public void IncrementMinRank() {
		minRank = Mathf.Clamp(minRank + 1, 0, Managers.Arena.RankData.Count);
		UpdateMinRankDisplay();
	}

	/// <summary>
	/// This is a coroutine, so it must be run with StartCoroutine; calling it directly does
	/// nothing. Touch stays off until the settings request finishes, whether it succeeds or not,
	/// and only a success shows the confirmation message.
	/// </summary>
	public IEnumerator SaveSettings() {
		IsTouchEnabled = false;

		int recruitmentStatus = 0;
		// Any toggle index other than 1 or 2 is sent as status 0.
		if (GuildType.SelectedIndex == 1) {
			recruitmentStatus = 1;
		} else if (GuildType.SelectedIndex == 2) {
			recruitmentStatus = 2;
		}
		var name = GuildNameInputField.Text;
		var message = GreetingInputField.Text;
		// The icon comes from the selected badge, which relies on Awake creating the badge buttons
		// in GuildIcons order.
		var iconId = Managers.Guild.GuildIcons[BadgeToggleGroup.SelectedIndex].IconId;

		yield return StartCoroutine(Managers.Guild.SetGuildSettings(name, recruitmentStatus, minRank, message, iconId, delegate(SetGuildSettingsResponse x) {
			if (x.Response.Result) {
				string popupMessage = LocalizationUtil.getLocalizedString("Messages/Guild Setting Update Message", "Guild setting updated!");
				Managers.Popup.Message(popupMessage);
			}
		}));
		IsTouchEnabled = true;
	}

	/// <summary>
	/// Index 0 and any index outside 1..4 show the events panel.
	/// </summary>
	public void OnTabChange() {
		switch (Tabs.SelectedIndex) {
			case 1:
				ShowOverview();
				break;
			case 2:
				ShowPerks();
				break;
			case 3:
				ShowActivity();
				break;
			case 4:
				ShowSettings();
				break;
			default:
				ShowEvents();
				break;
		}
	}

	void ShowEvents() {
		HideAllPanels();
		EventsPanel.SetActive(true);
	}

	void ShowOverview() {
		HideAllPanels();
		OverviewPanel.SetActive(true);
	}

	void ShowPerks() {
		HideAllPanels();
		PerksPanel.SetActive(true);
	}

	void ShowActivity() {
		HideAllPanels();
		ActivityPanel.SetActive(true);
	}

	void ShowSettings() {
		HideAllPanels();
		SettingsPanel.SetActive(true);
	}

	/// <summary>
	/// Every Show method calls this first, so exactly one of the five panels ends up active.
	/// </summary>
	void HideAllPanels() {
		EventsPanel.SetActive(false);
		OverviewPanel.SetActive(false);
		PerksPanel.SetActive(false);
		ActivityPanel.SetActive(false);
		SettingsPanel.SetActive(false);
	}

	/// <summary>
	/// Asks for confirmation, with the member's name put in place of "{x}", before handing
	/// leadership to that member; on success the overview panel is shown, and touch returns either
	/// way.
	/// </summary>
	void TransferLeadership(ServiceGuildMemberData memberData) {
		string confirmHeader = LocalizationUtil.getLocalizedString("Messages/Promote Leader");
		string confirmDescription = LocalizationUtil.getLocalizedString("Messages/Promote Leader Message");
		confirmDescription = confirmDescription.Replace("{x}", memberData.Name);
		string confirmButtonTitle = LocalizationUtil.getLocalizedString("UI Text/Promote");

		CallToActionPopup popup = Managers.Popup.Load<CallToActionPopup>(CallToActionPopupPrefab);
		popup.Init(confirmHeader, confirmDescription, confirmButtonTitle);
		popup.setOnAction(delegate(CallToActionPopup x) {
			IsTouchEnabled = false;
			var loading = Managers.Popup.Loading(LocalizationUtil.LocalizeUI("Processing..."));
			Managers.Guild.AssignGuildLeader(memberData.UserID, delegate(AssignGuildLeaderResponse response) {
				loading.Hide();
				if (response.Response.Result) {
					ShowOverview();
				}
				IsTouchEnabled = true;
			});
		});
		popup.Show();
	}

	/// <summary>
	/// Promotion needs no confirmation; touch is off and a loading popup shows until the reply, and
	/// a success shows the overview panel.
	/// </summary>
	void PromoteMember(ServiceGuildMemberData memberData) {
		IsTouchEnabled = false;
		var loading = Managers.Popup.Loading(LocalizationUtil.LocalizeUI("Processing..."));
		Managers.Guild.PromoteMember(memberData.UserID, delegate(PromoteGuildMemberResponse response) {
			loading.Hide();
			if (response.Response.Result) {
				ShowOverview();
			}
			IsTouchEnabled = true;
		});
	}

	/// <summary>
	/// Follows the same flow as PromoteMember, for the demote request.
	/// </summary>
	void DemoteMember(ServiceGuildMemberData memberData) {
		IsTouchEnabled = false;
		var loading = Managers.Popup.Loading(LocalizationUtil.LocalizeUI("Processing..."));
		Managers.Guild.DemoteMember(memberData.UserID, delegate(DemoteGuildMemberResponse response) {
			loading.Hide();
			if (response.Response.Result) {
				ShowOverview();
			}
			IsTouchEnabled = true;
		});
	}

	/// <summary>
	/// Like TransferLeadership, asks for confirmation with the member's name substituted before
	/// sending the kick.
	/// </summary>
	void KickMember(ServiceGuildMemberData memberData) {
		string confirmHeader = LocalizationUtil.getLocalizedString("Messages/Are You Sure?");
		string confirmDescription = LocalizationUtil.getLocalizedString("Messages/Kick Guild Message");
		confirmDescription = confirmDescription.Replace("{x}", memberData.Name);
		string confirmButtonTitle = LocalizationUtil.getLocalizedString("UI Text/Kick");

		CallToActionPopup popup = Managers.Popup.Load<CallToActionPopup>(CallToActionPopupPrefab);
		popup.Init(confirmHeader, confirmDescription, confirmButtonTitle);
		popup.setOnAction(delegate(CallToActionPopup x) {
			IsTouchEnabled = false;
			var loading = Managers.Popup.Loading(LocalizationUtil.LocalizeUI("Processing..."));
			Managers.Guild.KickMember(memberData.UserID, delegate(KickGuildMemberResponse response) {
				loading.Hide();
				if (response.Response.Result) {
					ShowOverview();
				}
				IsTouchEnabled = true;
			});
		});
		popup.Show();
	}

	/// <summary>
	/// The left arrow hides at rank 0 and the right arrow at RankData.Count, matching the clamp in
	/// the arrow handlers.
	/// </summary>
	void UpdateMinRankDisplay() {
		MinRankLeftButton.gameObject.SetActive(minRank > 0);
		MinRankRightButton.gameObject.SetActive(minRank < Managers.Arena.RankData.Count);
		MinRankPanel.initialize(Managers.Arena.GetRankData(minRank), minRank);
	}

	/// <summary>
	/// Copies the sprite id from the selected toggle's "On/Badge" child, which Awake set to that
	/// icon's name.
	/// </summary>
	public void OnBadgeSelect() {
		SelectedBadge.SetSprite(BadgeToggleGroup.SelectedToggleButton.transform.Find("On").Find("Badge").GetComponent<tk2dSprite>().spriteId);
	}

	/// <summary>
	/// On the home screen this only broadcasts GO_TO_GUILD_WAR for other code to handle. On other
	/// screens it navigates to the war screen when a war exists, or shows a message when none does.
	/// Popup coroutines are stopped whenever it leaves.
	/// </summary>
	public void GoToGuildWar() {
		if (Managers.Screen.CurrentScreen == TScreen.Home) {
			Managers.Popup.StopAllPopupCoroutines();
			Messenger.Broadcast("GO_TO_GUILD_WAR");
		} else {
			if (Managers.GuildWar.CurrentGuildWar == null) {
				string message = LocalizationUtil.LocalizeMessage("Check back later for a new Rumble event!", "No Rumble Event Message");
				Managers.Popup.Message(message);
			} else {
				Managers.Popup.StopAllPopupCoroutines();
				Managers.Screen.NavigateTo(TScreen.GuildWar);
			}
		}
	}

	/// <summary>
	/// Same flow as GoToGuildWar, for the siege event and screen.
	/// </summary>
	public void GoToGuildSiege() {
		if (Managers.Screen.CurrentScreen == TScreen.Home) {
			Managers.Popup.StopAllPopupCoroutines();
			Messenger.Broadcast("GO_TO_GUILD_SIEGE");
		} else {
			if (Managers.GuildSiege.SiegeEvent == null) {
				string message = LocalizationUtil.LocalizeMessage("Check back later for a new Siege event!", "No Siege Event Message");
				Managers.Popup.Message(message);
			} else {
				Managers.Popup.StopAllPopupCoroutines();
				Managers.Screen.NavigateTo(TScreen.GuildSiege);
			}
		}
	}

	/// <summary>
	/// Opens the guild chat window only when the API exists and reports ready; otherwise the button
	/// does nothing.
	/// </summary>
	public void ShowGuildChatPopup() {
		var kongregateAPI = KongregateAPI.GetAPI();
		if (kongregateAPI != null && kongregateAPI.IsReady()) {
			kongregateAPI.Mobile.OpenKongregateWindow("guild_chat");
		}
	}

	/// <summary>
	/// Starts a battle against the member. A failure is treated as an invalid deck: touch returns,
	/// and a popup offers to edit the deck, navigating only after that popup hides. On success,
	/// touch stays off while the combat screen loads.
	/// </summary>
	void ChallengePlayer(ServiceGuildMemberData memberData) {
		IsTouchEnabled = false;
		var loading = Managers.Popup.Loading(LocalizationUtil.LocalizeUI("Loading..."));
		Managers.Arena.StartGuildBattle(memberData.UserID, delegate(StartArenaBattleResponse x) {
			loading.Hide();
			if (!x.Response.Result) {
				IsTouchEnabled = true;
				CallToActionPopup invalidPopup = Managers.Popup.Load<CallToActionPopup>(null);
				invalidPopup.Init(LocalizationUtil.LocalizeUI("Invalid Deck"), LocalizationUtil.LocalizeUI("Your active deck is not valid."), LocalizationUtil.LocalizeUI("Edit Deck"), "icon_pack1");
				invalidPopup.setOnAction(delegate(CallToActionPopup y) {
					invalidPopup.setOnHide(delegate(Popup a) {
						Managers.Screen.NavigateTo(TScreen.EditDeck);
					});
				});
				invalidPopup.Show();
			} else {
				Managers.Screen.NavigateTo(TScreen.Combat);
			}
		});
	}
}
