using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DorvaDex.Data;

/// <summary>
/// The weekly and monthly login bonus calendars (login_bonus) and the daily reset time. The
/// server claims each day's bonus itself; the client shows a newly claimed day once, in the
/// daily rewards popup.
/// </summary>
[AddComponentMenu("Tyrant/Managers/Login Bonus Manager")]
public class LoginBonusManager : GameManager
{
	private long _dailyBonusResetTime;

	public ServiceLoginBonusData MonthlyLoginBonus { get; private set; }

	public ServiceLoginBonusData WeeklyLoginBonus { get; private set; }

	/// <summary>
	/// Unix time of the next daily bonus; the next midnight UTC when the server sent none.
	/// </summary>
	public long DailyBonusResetTime
	{
		get
		{
			long now = DorvaDex.AbstractManagers.GameTime.seconds;
			if (_dailyBonusResetTime > now)
			{
				return _dailyBonusResetTime;
			}
			return (now / 86400 + 1) * 86400;
		}
	}

	public override void Startup()
	{
		_status = TManagerStatus.Started;
	}

	public override void Shutdown()
	{
		_status = TManagerStatus.Shutdown;
	}

	public override void OnAPIResponse(JSONObject json)
	{
		if (json.HasField("login_bonus"))
		{
			List<ServiceLoginBonusData> calendars = json.ToJSONList<ServiceLoginBonusData>("login_bonus");
			MonthlyLoginBonus = calendars.Find(x => x.Type == ServiceLoginBonusData.CALENDAR_TYPE_MONTHLY);
			WeeklyLoginBonus = calendars.Find(x => x.Type == ServiceLoginBonusData.CALENDAR_TYPE_WEEKLY);
		}

		if (json.HasField("daily_bonus_reset_time"))
		{
			_dailyBonusResetTime = json.ToJSONLong("daily_bonus_reset_time");
		}
	}

	/// <summary>
	/// When a calendar has a day claimed since it was last shown, shows the daily rewards popup
	/// with that day's claim animated and waits for it to close. Nothing is shown while a tutorial
	/// runs; the day is then shown on a later visit.
	/// </summary>
	public IEnumerator ShowLoginBonus()
	{
		if (Managers.Tutorial.IsActive)
		{
			yield break;
		}

		int monthlyDay = NewlyClaimedDay(MonthlyLoginBonus);
		int weeklyDay = NewlyClaimedDay(WeeklyLoginBonus);
		if (monthlyDay == 0 && weeklyDay == 0)
		{
			yield break;
		}

		MarkShown(MonthlyLoginBonus);
		MarkShown(WeeklyLoginBonus);

		bool closed = false;
		DailyRewardsPopup popup = Managers.Popup.Load<DailyRewardsPopup>().Init(monthlyDay, weeklyDay);
		popup.OnHideEvent += x => closed = true;
		popup.ShowOrQueue();
		while (!closed && popup != null)
		{
			yield return null;
		}
	}

	/// <summary>
	/// The 1-based day last claimed, if it has not been shown yet; otherwise 0.
	/// </summary>
	private static int NewlyClaimedDay(ServiceLoginBonusData calendar)
	{
		if (calendar == null || calendar.NumBonusesClaimed <= 0)
		{
			return 0;
		}
		return PlayerPrefs.GetInt(ShownKey(calendar), 0) < calendar.NumBonusesClaimed ? calendar.NumBonusesClaimed : 0;
	}

	private static void MarkShown(ServiceLoginBonusData calendar)
	{
		if (calendar != null)
		{
			PlayerPrefs.SetInt(ShownKey(calendar), calendar.NumBonusesClaimed);
		}
	}

	/// <summary>
	/// One key per calendar and cycle, so a new week or month starts from nothing shown.
	/// </summary>
	private static string ShownKey(ServiceLoginBonusData calendar)
	{
		return "login_bonus_shown_" + calendar.CalendarID + "_" + calendar.CycleID;
	}
}
