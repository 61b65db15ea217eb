/*
 * Reads a player's profile from "user_profile_info": the user record, PvP rank data, a commander
 * card and an optional guild. Every property stays unset when that field is absent.
 */
using DorvaDex.Data;
using UnityEngine;

public class GetUserProfileResponse : GameServiceResponse
{
	public ServiceUserData UserData { get; private set; }

	public readonly PlayerPvpData PVPData;

	public ServiceCardData CommanderData { get; private set; }

	public ServiceGuildData GuildData { get; private set; }

	public GetUserProfileResponse(JSONObject json)
		: base(json)
	{
		if (json.HasField("user_profile_info"))
		{
			JSONObject field = json.GetField("user_profile_info");
			UserData = new ServiceUserData(field);
			field.DeserializeField<PlayerPvpData>("pvp_data", ref PVPData);
			int commanderID = field.GetField("commander").ToJSONInt("unit_id");
			// The commander's level defaults to 1 when absent, and only its unit id and level
			// reach the card record.
			int commanderLevel = field.GetField("commander").ToJSONInt("level", 1);
			CommanderData = new ServiceCardData(commanderID, commanderLevel);
			if (field.HasField("guild"))
			{
				GuildData = new ServiceGuildData(field.GetField("guild"));
			}
		}
	}
}
