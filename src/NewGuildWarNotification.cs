/*
 * Shows a badge while a guild war is active, has not been seen and has not ended, re-checked on
 * Awake and on each EVENTS_UPDATED.
 */
using UnityEngine;

public class NewGuildWarNotification : MonoBehaviour
{
	ServiceEventData _guildWarEventData;

	void Awake()
	{
		Refresh();
		Messenger.AddListener("EVENTS_UPDATED", Refresh);
	}

	void OnDestroy()
	{
		Messenger.RemoveListener("EVENTS_UPDATED", Refresh);
	}

	void Refresh()
	{
        bool Active = Managers.GuildWar.GuildWarActive && Managers.GuildWar.CurrentGuildWar != null && 
            !Managers.GuildWar.HasSeenGuildWar(Managers.GuildWar.CurrentGuildWar.EventID);
        // CurrentGuildWar is only read here when Active is already true, because && short-circuits
        // on a null war.
        Active = Active && Managers.GuildWar.CurrentGuildWar.EndTime > DorvaDex.AbstractManagers.GameTime.seconds;
        gameObject.SetActive(Active);
	}
}
