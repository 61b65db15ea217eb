using System;
using UnityEngine;
using LanviMex.Utils;

/// <summary>
/// Device notifications for while the game is away: energy full, research done and a new rumble
/// match, each only when the player's setting for it is on. They are scheduled when the game
/// pauses or quits and cancelled when it comes back.
/// </summary>
[AddComponentMenu("Tyrant/Managers/Notification Manager")]
public class NotificationManager : GameManager
{
	private const int ENERGY_NOTIFICATION_ID = 1;
	private const int GUILD_WAR_MATCH_NOTIFICATION_ID = 2;
	/// <summary>
	/// Research notifications take this id plus the research slot.
	/// </summary>
	private const int RESEARCH_NOTIFICATION_ID = 100;

	public override void Startup()
	{
		_status = TManagerStatus.Started;
	}

	public override void Shutdown()
	{
		_status = TManagerStatus.Shutdown;
	}

	public void ScheduleOnPauseNotifications()
	{
		CancelAll();

		PlayerManager player = Managers.Player;
		if (player == null || player.UserData == null)
		{
			return;
		}
		long now = DorvaDex.AbstractManagers.GameTime.seconds;

		if (player.EnergyNotifSetting && player.Energy < player.MaxEnergy)
		{
			// The point being charged, then one full period per further missing point.
			long secondsToFull = player.EnergyRechargeTimeLeft + (long)(player.MaxEnergy - player.Energy - 1) * player.EnergyRechargeTime;
			Schedule(ENERGY_NOTIFICATION_ID, secondsToFull, LocalizationUtil.LocalizeMessage("Your energy is full! Time for battle!", "Energy Full Notification"));
		}

		if (player.ResearchNotifSetting && player.taskData != null)
		{
			foreach (ServiceUserTaskData task in player.taskData)
			{
				if (task.Type == ServiceUserTaskData.TYPE_RESEARCH && task.EndTime > now)
				{
					Schedule(RESEARCH_NOTIFICATION_ID + task.Slot, task.EndTime - now, LocalizationUtil.LocalizeMessage("Your research is complete!", "Research Complete Notification"));
				}
			}
		}

		GuildWarManager guildWar = Managers.GuildWar;
		if (player.GuildWarMatchNotifSetting && Managers.Guild != null && Managers.Guild.PlayerHasGuild
			&& guildWar != null && guildWar.GuildWarActive && guildWar.CurrentGuildWar != null
			&& guildWar.CurrentGuildWar.GuildWarData.CurrentMatch != null)
		{
			// The next match starts when the current one ends.
			long matchEnd = guildWar.CurrentGuildWar.GuildWarData.CurrentMatch.EndTime;
			if (matchEnd > now)
			{
				Schedule(GUILD_WAR_MATCH_NOTIFICATION_ID, matchEnd - now, LocalizationUtil.LocalizeMessage("A new Rumble match has begun!", "Guild War Match Notification"));
			}
		}
	}

	public void CancelAll()
	{
		Debug.Log("Notifications cancelled");
		LocalNotification.CancelAllNotifications();
	}

	private static void Schedule(int id, long delaySeconds, string message)
	{
		Debug.Log("Notification " + id + " scheduled in " + delaySeconds + " s: " + message);
		LocalNotification.SendNotification(id, TimeSpan.FromSeconds(delaySeconds), AppInfo.ProductName, message);
	}
}
