/*
 * Reads the guild activity feed from a service reply; when the "guild_feed" key is absent, Feed
 * stays null.
 */
using System.Collections.Generic;
using DorvaDex.Data;
using UnityEngine;

public class GetGuildFeedResponse : GameServiceResponse
{
	public List<ServiceGuildActivityData> Feed { get; private set; }

	public GetGuildFeedResponse(JSONObject json)
		: base(json)
	{
		if (json.HasField("guild_feed"))
		{
			Feed = json.ToJSONList<ServiceGuildActivityData>("guild_feed");
		}
	}
}
