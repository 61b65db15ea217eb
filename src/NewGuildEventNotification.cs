/*
 * Shows this object only while a guild war or guild siege is running, has not been marked seen and
 * has not yet ended. It checks again on each EVENTS_UPDATED message.
 */
using UnityEngine;
using UnityEngine.UI;

public class NewGuildEventNotification : MonoBehaviour
{
	private void Awake()
	{
		// The object starts hidden. Refresh runs here only when a war or siege event exists.
		gameObject.SetActive(false);

		if (Managers.GuildWar.CurrentGuildWar != null || Managers.GuildSiege.SiegeEvent != null)
			Refresh();

		Messenger.AddListener("EVENTS_UPDATED", Refresh);
	}

	private void OnDestroy()
	{
		Messenger.RemoveListener("EVENTS_UPDATED", Refresh);
	}

	private void Refresh()
	{
		bool isGuildWarNew = Managers.GuildWar.GuildWarActive && Managers.GuildWar.CurrentGuildWar != null && !Managers.GuildWar.HasSeenGuildWar(Managers.GuildWar.CurrentGuildWar.EventID);
		// An event counts only while its EndTime is still later than the current game time in
		// seconds.
		isGuildWarNew = isGuildWarNew && Managers.GuildWar.CurrentGuildWar.EndTime > DorvaDex.AbstractManagers.GameTime.seconds;

		bool isGuildSiegeNew = Managers.GuildSiege.SiegeEvent != null && !Managers.GuildSiege.HasSeenGuildSiege(Managers.GuildSiege.SiegeEvent.EventID);
		isGuildSiegeNew = isGuildSiegeNew && Managers.GuildSiege.SiegeEvent.EndTime > DorvaDex.AbstractManagers.GameTime.seconds;

		// Either qualifying event is enough to show the object.
		gameObject.SetActive(isGuildWarNew || isGuildSiegeNew);
	}
}
