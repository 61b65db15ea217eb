/*
 * Loads a guild's details by ID and shows its info panel, member list and a join button. The popup
 * hides itself if the request fails or the guild has no members. Init hides the content and shows
 * a loader, and OnGuildInfo fills everything in when the response arrives. Joining either sends a
 * join request or accepts an invite, and each member row can start a guild battle.
 */
using LanviMex.Utils;
using UnityEngine;

public class GuildDetailsPopup : Popup
{

	public GuildEntry GuildInfo;
	public tk2dUIScrollableArea MemberListScroller;
	public tk2dUILayoutContainerSizer MemberListContainer;
	public tk2dUIItem JoinButton;
	public GameObject Loading;
	public GameObject GuildMemberEntryPrefab;

	/// <summary>
	/// Stays null until OnGuildInfo succeeds. OnJoin reads it, so joining depends on the info
	/// having loaded.
	/// </summary>
	private ServiceGuildData model;

	public GuildDetailsPopup Init(int guildID)
	{
		base.Init();

		this.GuildInfo.gameObject.SetActive(false);
		this.MemberListScroller.gameObject.SetActive(false);

		Managers.Guild.GetGuildInfo(guildID, OnGuildInfo);

		this.JoinButton.gameObject.SetActive(false);
		this.Loading.SetActive(true);

		return this;
	}

	public void OnJoin()
	{
		// Recruitment status 0 sends a direct join; any other value accepts an invite instead.
		// Either way the popup hides only on a successful result.
		if (model.RecruitmentStatus == 0)
		{
			Managers.Guild.JoinGuild(model.GuildID, delegate(JoinGuildResponse r) {
				if (r.Response.Result)
					this.Hide();
			});

			return;
		}

		Managers.Guild.AcceptInvite(model.GuildID, delegate(AcceptGuildInviteResponse r) {
			if (r.Response.Result)
				this.Hide();
		});
	}

	private void OnGuildInfo(GetGuildInfoResponse response)
	{
		Loading.SetActive(false);
		if (!response.Response.Result)
		{
			// On failure the server's message is shown, and this popup hides from the callback
			// passed to that message.
			Managers.Popup.Message(response.Response.ResultMessage, null, delegate(Popup a) {
				this.Hide();
			}, 4f, 0, 600, 208, false);
			return;
		}

		ServiceGuildData guildData = response.Guild;
		model = guildData;

		// Join is shown to players with no guild or with a different guild, and hidden from this
		// guild's own members.
		JoinButton.gameObject.SetActive(Managers.Guild.PlayerHasGuild ? (Managers.Guild.Guild.GuildID != model.GuildID) : true);

		GuildInfo.init(model);
		GuildInfo.gameObject.SetActive(true);
		GuildInfo.setOnJoinAction(delegate(ServiceGuildData x) { OnJoin(); });
		// A null or empty member list shows a message and then hides this popup, leaving the
		// member list hidden.
		if (guildData.Members != null && guildData.Members.Count > 0)
		{
			foreach (ServiceGuildMemberData member in guildData.Members)
			{
				GuildMemberEntry memberEntry = GameObject.Instantiate(GuildMemberEntryPrefab).GetComponent<GuildMemberEntry>();
				memberEntry.init(member, false);
				this.MemberListContainer.AddLayout(memberEntry.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
				memberEntry.setOnChallengeAction(ChallengePlayer);
			}

			// The scroll length is set once, after every member row has been added.
			this.MemberListScroller.ContentLength = this.MemberListContainer.GetInnerSize().y;
			this.MemberListScroller.gameObject.SetActive(true);
		}
		else
		{
			Managers.Popup.Message(LocalizationUtil.getLocalizedString("Messages/No Guild Message", string.Empty),
										delegate(Popup a) { this.Hide(); },
										null, 4f, 0, 600, 208, false);
		}
	}

	private void ChallengePlayer(ServiceGuildMemberData memberData)
	{
		// Touch stays off while the battle request runs. It is restored only on failure, since
		// success changes to the combat screen.
		this.IsTouchEnabled = false;

		LoadingPopup loading = Managers.Popup.Loading(LocalizationUtil.LocalizeUI("Loading..."));
		Managers.Arena.StartGuildBattle(memberData.UserID, delegate(StartArenaBattleResponse x)
		{
			loading.Hide();

			if (!x.Response.Result)
			{
				this.IsTouchEnabled = true;

				CallToActionPopup popup = Managers.Popup.Load<CallToActionPopup>();
				popup.Init(LocalizationUtil.LocalizeUI("Invalid Deck"), LocalizationUtil.LocalizeUI("Your active deck is not valid."), LocalizationUtil.LocalizeUI("Edit Deck"), "icon_pack1", null, false, false, string.Empty);
				// The deck editor opens from the hide handler, so it appears only after the
				// call-to-action popup closes.
				popup.setOnAction(delegate(CallToActionPopup y) {
					popup.setOnHide(delegate(Popup a) {
						Managers.Screen.NavigateTo(TScreen.EditDeck);
					});
				});
				popup.Show();

				return;
			}

			Managers.Screen.NavigateTo(TScreen.Combat);
		});
	}
}
