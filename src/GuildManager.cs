/*
 * Keeps the player's guild state in sync with server responses and forwards guild actions to the
 * shared service. OnAPIResponse fills the guild, invites, bonuses, icons and character token from
 * whichever fields a response carries, then broadcasts "MY_GUILD_UPDATED". The request methods
 * only start service coroutines and hand the results to the caller's callback; only LeaveGuild
 * changes local state itself, clearing Guild on success. The character token request is wired
 * through the messenger between Startup and Shutdown.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using DorvaDex.Data;

public class GuildManager : GameManager
{
	public ServiceGuildData Guild { get; private set; }

	public List<ServiceGuildInviteData> Invites { get; private set; }

	public int CreateGuildLevelReq { get; private set; }

	public int CreateGuildCost { get; private set; }

	/// <summary>
	/// PlayerHasGuild, PlayerIsLeader and PlayerIsOfficer are worked out on each read from Guild
	/// and PlayerMemberData, so they follow any replacement made by OnAPIResponse.
	/// </summary>
	public bool PlayerHasGuild { get { return Guild != null; } }
	public ServiceGuildMemberData PlayerMemberData { get; private set; }
	public bool PlayerIsLeader { get { return IsLeader(PlayerMemberData); } }
	public bool PlayerIsOfficer { get { return IsOfficer(PlayerMemberData); } }

	public List<ServiceGuildBonusData> GuildBonus { get; private set; }

	public List<ServiceGuildIconData> GuildIcons { get; private set; }

	public string CharacterToken { get; private set; }

	public override void Startup()
	{
		Messenger.AddListener("CHARACTER_TOKEN_REQUEST", OnCharacterTokenRequest);
		_status = TManagerStatus.Started;
	}

	public override void Shutdown()
	{
		Messenger.RemoveListener("CHARACTER_TOKEN_REQUEST", OnCharacterTokenRequest);

		_status = TManagerStatus.Shutdown;
	}

	/// <summary>
	/// Asks the service for a new character token; the callback ignores the result.
	/// </summary>
	private void OnCharacterTokenRequest()
	{
		GetNewCharacterToken(response => {
		});
	}

	public override void OnAPIResponse(JSONObject json)
	{
		// bNotify records whether any guild field was present, so "MY_GUILD_UPDATED" is sent once
		// per response rather than once per field. A response holding only "character_token" does
		// not trigger it.
		bool bNotify = false;

		if(json.HasField("guild_bonus"))
		{
			GuildBonus = json.ToJSONList<ServiceGuildBonusData>("guild_bonus");
			bNotify = true;
		}

		if(json.HasField("guild_icons"))
		{
			GuildIcons = json.ToJSONList<ServiceGuildIconData>("guild_icons");
			bNotify = true;
		}

		if (json.HasField("faction")) {
			Guild = new ServiceGuildData(json.GetField("faction"));
			// A guild ID of 0 marks "no guild", so Guild is set to null and PlayerHasGuild turns
			// false.
			if(Guild.GuildID == 0)
				Guild = null;

			// The level requirement and the cost are written only while they are still 0, so the
			// first nonzero values received are kept for all later responses.
			if(CreateGuildLevelReq == 0)
				CreateGuildLevelReq = json.ToJSONInt("guild_level_req", 0);

			if(CreateGuildCost == 0)
				CreateGuildCost = json.ToJSONInt("guild_cost", 0);

			// Recomputed after Guild changes so the leader and officer checks follow the new
			// member list. It becomes null when the player has no guild.
			PlayerMemberData = GetMember(Managers.Player.UserID);
			bNotify = true;
		}
		
		if(json.HasField("faction_invites")) {
			Invites = json.ToJSONList<ServiceGuildInviteData>("faction_invites");
			bNotify = true;
		}

		if(json.HasField("character_token")) {
			string newCharacterToken = json.ToJSONString("character_token", string.Empty);

			// The token is kept only when the KongregateAPI is ready and the value is neither
			// empty nor "0"; otherwise it is stored as empty.
			if(KongregateAPI.GetAPI() != null && KongregateAPI.GetAPI().IsReady() && newCharacterToken != string.Empty && newCharacterToken != "0")
			{
				Debug.Log("calling Kong API to set characterToken");
				KongregateAPI.GetAPI().Services.SetCharacterToken(newCharacterToken);
			}
			else
			{
				newCharacterToken = string.Empty;
			}

			// The comparison runs before assignment, so "CHARACTER_TOKEN_UPDATED" fires only on a
			// change. Before any token is stored, CharacterToken is null, so the first response
			// with this field always counts as a change, even when the token ends up empty.
			if(!newCharacterToken.Equals(CharacterToken)) {
				Messenger.Broadcast("CHARACTER_TOKEN_UPDATED");
			}

			CharacterToken = newCharacterToken;
		}

		if(bNotify)
			Messenger.Broadcast("MY_GUILD_UPDATED");
	}
	
	public ServiceGuildMemberData GetMember(int UserID)
	{
		// Returns null when there is no guild, no member list, or no member with that ID.
		return Guild == null || Guild.Members == null ? null : Guild.Members.Find(x => x.UserID == UserID);
	}
	
	public bool IsLeader(ServiceGuildMemberData member)
	{
		return member != null && member.Role == TIGuildRole.Leader;
	}
	
	public bool IsOfficer(ServiceGuildMemberData member)
	{
		return member != null && member.Role == TIGuildRole.Officer;
	}

	/// <summary>
	/// Unknown IDs get a placeholder icon with ID 0 and the name "guildNone" instead of null.
	/// </summary>
	public ServiceGuildIconData GetIcon(int iconId)
	{
		ServiceGuildIconData icon = GuildIcons.FirstOrDefault(x => x.IconId == iconId);
		if(icon == null) {
			icon = new ServiceGuildIconData();
			icon.IconId = 0;
			icon.Name = "guildNone";
		}

		return icon;
	}
	
	/// <summary>
	/// Returns an IEnumerator, so nothing happens until the caller runs it with StartCoroutine; it
	/// finishes when the service request finishes. SetGuildSettings and GetGuildFeed work the same
	/// way.
	/// </summary>
	public IEnumerator CreateGuild(string Name, Action<CreateGuildResponse> callback)
	{	
		yield return StartCoroutine(Service.CreateGuild(Name, callback));
	}
	
	public void UpdateGuild(Action<UpdateGuildResponse> callback)
	{		
		StartCoroutine(Service.UpdateGuild(callback));
	}
	
	public void JoinGuild(int GuildID, Action<JoinGuildResponse> callback)
	{		
		StartCoroutine(Service.JoinGuild(GuildID, callback));

		// The analytics event is sent right after the request starts, before its result is known.
		Managers.Analytics.SendAdjustEvent("adjust.EVENT_TOKEN");
	}
	
	public void LeaveGuild(Action<LeaveGuildResponse> callback)
	{		
		// Guild is cleared locally only when the service reports success; the caller's callback,
		// if one was given, then receives the response.
		StartCoroutine(Service.LeaveGuild(response => {
			if(response.Response.Result) {
				Guild = null;
			}

			if(callback != null) {
				callback(response);
			}
		}));
	}
	
	public IEnumerator SetGuildSettings(string Name, int RecruitmentStatus, int MinRating, string Message, int IconID, Action<SetGuildSettingsResponse> callback)
	{		
		yield return StartCoroutine(Service.SetGuildSettings(Name, RecruitmentStatus, MinRating, Message, IconID, callback));
	}

	public void AssignGuildLeader(int UserID, Action<AssignGuildLeaderResponse> callback)
	{		
		StartCoroutine(Service.AssignGuildLeader(UserID, callback));
	}

	public void PromoteMember(int UserID, Action<PromoteGuildMemberResponse> callback)
	{		
		StartCoroutine(Service.PromoteGuildMember(UserID, callback));
	}
	
	public void DemoteMember(int UserID, Action<DemoteGuildMemberResponse> callback)
	{		
		StartCoroutine(Service.DemoteGuildMember(UserID, callback));
	}
	
	public void KickMember(int UserID, Action<KickGuildMemberResponse> callback)
	{		
		StartCoroutine(Service.KickGuildMember(UserID, callback));
	}
	
	public void SendInvite(int UserID, Action<SendGuildInviteResponse> callback)
	{		
		StartCoroutine(Service.SendGuildInvite(UserID, callback));
	}
	
	public void RevokeInvite(int UserID, Action<RevokeGuildInviteResponse> callback)
	{		
		StartCoroutine(Service.RevokeGuildInvite(UserID, callback));
	}
	
	public void RevokeAllInvites(Action<RevokeAllGuildInvitesResponse> callback)
	{
		StartCoroutine(Service.RevokeAllGuildInvites(callback));
	}
	
	public void AcceptInvite(int GuildID, Action<AcceptGuildInviteResponse> callback)
	{
		StartCoroutine(Service.AcceptGuildInvite(GuildID, callback));
	}
	
	public void RejectInvite(int GuildID, Action<RejectGuildInviteResponse> callback)
	{
		StartCoroutine(Service.RejectGuildInvite(GuildID, callback));
	}
	
	public IEnumerator GetGuildFeed(Action<GetGuildFeedResponse> callback)
	{
		yield return StartCoroutine(Service.GetGuildFeed(callback));
	}

	public void GetRecruitingGuilds(Action<GetGuildsResponse> callback)
	{
		StartCoroutine(Service.GetRecruitingGuilds(callback));
	}

	public void SearchGuilds(string search, Action<GetGuildsResponse> callback)
	{
		StartCoroutine(Service.SearchGuilds(search, callback));
	}
	
	public void GetTopGuilds(Action<GetGuildsResponse> callback)
	{
		StartCoroutine(Service.GetTopGuilds(callback));
	}

	public void GetNewCharacterToken(Action<GetNewCharacterTokenResponse> callback)
	{		
		StartCoroutine(Service.GetNewCharacterToken(callback));
	}

	public void GetGuildInfo(int GuildID, Action<GetGuildInfoResponse> callback)
	{
		StartCoroutine(Service.GetGuildInfo(GuildID, callback));
	}
}
