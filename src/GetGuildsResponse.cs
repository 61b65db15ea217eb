/*
 * Reads a guild list from a reply; "guilds" is checked after "recruiting_guilds", so it wins when
 * both are present, and Guilds stays null when neither is.
 */
using System.Collections.Generic;
using DorvaDex.Data;
using UnityEngine;

public class GetGuildsResponse : GameServiceResponse
{
	public List<ServiceGuildData> Guilds { get; private set; }

	public GetGuildsResponse(JSONObject json)
		: base(json)
	{
		if (json.HasField("recruiting_guilds"))
		{
			Guilds = json.ToJSONList<ServiceGuildData>("recruiting_guilds");
		}
		if (json.HasField("guilds"))
		{
			Guilds = json.ToJSONList<ServiceGuildData>("guilds");
		}
	}
}
