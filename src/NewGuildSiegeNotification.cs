/*
 * Shows this object only while the current guild siege is unseen and unexpired, checking at Awake
 * and on each GUILD_SIEGE_STATUS_UPDATED message.
 */
using UnityEngine;
using UnityEngine.UI;

public class NewGuildSiegeNotification : MonoBehaviour
{
	private void Awake()
	{
		Refresh();

		Messenger.AddListener("GUILD_SIEGE_STATUS_UPDATED", Refresh);
	}

	private void OnDestroy()
	{
		// Unsubscribing stops Refresh from being called on a destroyed object.
		Messenger.RemoveListener("GUILD_SIEGE_STATUS_UPDATED", Refresh);
	}

	private void Refresh()
	{
		bool isGuildSiegeNew = Managers.GuildSiege.SiegeEvent != null && !Managers.GuildSiege.HasSeenGuildSiege(Managers.GuildSiege.SiegeEvent.EventID);
		isGuildSiegeNew = isGuildSiegeNew && Managers.GuildSiege.SiegeEvent.EndTime > DorvaDex.AbstractManagers.GameTime.seconds;
		gameObject.SetActive(isGuildSiegeNew);
	}
}
