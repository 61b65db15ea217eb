/*
 * Shows the monthly and weekly login-reward calendars in two tabbed panels, with a countdown to
 * the next reward. Init fills in the month labels and the days remaining, stores the just-claimed
 * day for each calendar, and fills the reward slots. After the popup is shown, the selected tab's
 * panel plays a claimed animation once for that day. Update counts the shared countdown down and
 * redraws it about once per whole second.
 */
using UnityEngine;
using static DorvaDex.AbstractManagers;
using LanviMex.Utils;
using TMPro;
using System;

public class DailyRewardsPopup : Popup
{
	public Transform MainPanel;
    public tk2dUIToggleButtonGroup Tabs;
    public tk2dUIToggleButton MonthlyTab;
    public tk2dUIToggleButton WeeklyTab;

    public GameObject MonthlyPanel;
    public TextMeshPro[] MonthTexts;
    public TextMeshPro MonthlyDaysRemainingText;
    public TextMeshPro MonthlyNextItemTimeText;
	/// <summary>
	/// Slots for the first days of the month; a bonus past the last slot is shown on
	/// RestOfMonthReward.
	/// </summary>
	public DailyLoginReward[] MonthlyRewards;
	public DailyLoginReward RestOfMonthReward;

    public GameObject WeeklyPanel;
    public TextMeshPro WeeklyDaysRemainingText;
    public TextMeshPro WeeklyNextItemTimeText;
    public DailyLoginReward[] WeeklyRewards;

	/// <summary>
	/// One-based index of the day just claimed, where 0 means none. It is set to 0 after its
	/// animation starts, so the animation plays only once.
	/// </summary>
	private int _claimedMonthlyDailyReward;
    private int _claimedWeeklyDailyReward;

    /// <summary>
    /// Seconds left until the daily bonus resets; Update counts it down.
    /// </summary>
    private float _nextItemTimeLeft;

	private void Awake()
	{
	}

	public DailyRewardsPopup Init(int claimedMonthlyDailyReward = 0, int claimedWeeklyDailyReward = 0)
	{
		base.Init();

        foreach(TextMeshPro tmp in MonthTexts)
        {
            tmp.text = FormatUtils.MonthName(DateTime.Now.Month);
        }
        // For example, in a 30-day month on the 28th this gives 2. On the last day of the month it
        // gives 0.
        int daysInMonthLeft = (DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month)) - DateTime.Now.Day;;
        MonthlyDaysRemainingText.text = (daysInMonthLeft == 1 ? daysInMonthLeft + " " + LocalizationUtil.LocalizeUI("Day Remaining", null): daysInMonthLeft + " " + LocalizationUtil.LocalizeUI("Days Remaining", null) );

        // Weekly count is 7 minus the bonuses already claimed, or 7 when there is no weekly data.
        // For example, 6 claimed leaves 1 and uses the singular label.
        int RewardLeft =  (Managers.LoginBonus.WeeklyLoginBonus == null ? 7 : (7 - Managers.LoginBonus.WeeklyLoginBonus.NumBonusesClaimed));
        WeeklyDaysRemainingText.text = (RewardLeft == 1 ? RewardLeft + " " + LocalizationUtil.LocalizeUI("Day Remaining", null) : RewardLeft + " " + LocalizationUtil.LocalizeUI("Days Remaining", null) );
        
        _claimedMonthlyDailyReward = claimedMonthlyDailyReward;
        _claimedWeeklyDailyReward = claimedWeeklyDailyReward;

        _nextItemTimeLeft = Managers.LoginBonus.DailyBonusResetTime - GameTime.seconds;

		populateRewards();
        
		return this;
	}

	public override void OnAfterShow()
	{
		base.OnAfterShow();
        // The panel is chosen only after the popup is shown, so the claimed animation starts when
        // it is visible.
        OnTabChange();
	}

	protected override void Start()
	{
		base.Start();

        // Recomputes the remaining time and draws it once before Update starts ticking.
        _nextItemTimeLeft = Managers.LoginBonus.DailyBonusResetTime - GameTime.seconds;
        showTimeRemaining();
	}

    private void Update()
    {
        // Stops once time reaches zero; the label is not redrawn after that.
        if(_nextItemTimeLeft <= 0)
        {
            return;
        }

        _nextItemTimeLeft -= Time.deltaTime;
        // Redraws when one more frame of the same length would cross a whole second. For example,
        // t = 5.01 and dt = 0.016 give floor(4.994) = 4 < 5, so the label is redrawn.
        if(Mathf.Floor(_nextItemTimeLeft - Time.deltaTime) < Mathf.Floor(_nextItemTimeLeft))
        {
            showTimeRemaining();
        }
    }

    public void OnTabChange()
    {
        // Index 0 shows the monthly panel and index 1 the weekly panel; any other index changes
        // nothing.
        switch(Tabs.SelectedIndex)
        {
            case 0:
                showMonthlyRewards();
                break;
            case 1:
                showWeeklyRewards();
                break;
        }
    }

    private void showTimeRemaining()

    {
        // Both labels get the same remaining time, rounded to whole seconds.
        ScreenUtil.ShowCountdown(MonthlyNextItemTimeText, Mathf.RoundToInt(_nextItemTimeLeft), string.Empty, LocalizationUtil.LocalizeUI("Next Item:", null), false, false);
        ScreenUtil.ShowCountdown(WeeklyNextItemTimeText, Mathf.RoundToInt(_nextItemTimeLeft), string.Empty, LocalizationUtil.LocalizeUI("Next Item:", null), false, false);
    }

	private void showMonthlyRewards()
    {
        hideAllPanels();
        
        MonthlyPanel.SetActive(true);

        // A claimed index past the slot count plays on RestOfMonthReward. For example, with 10
        // slots a claimed index of 12 uses that reward.
        if(_claimedMonthlyDailyReward > 0)
        {
            if (_claimedMonthlyDailyReward <= MonthlyRewards.Length)
			{
                StartCoroutine(MonthlyRewards[_claimedMonthlyDailyReward - 1].ShowClaimedAnimation());
			}
			else
			{
                StartCoroutine(RestOfMonthReward.ShowClaimedAnimation());
			}
			_claimedMonthlyDailyReward = 0;
        }
    }

    private void showWeeklyRewards()
    {
        hideAllPanels();

        WeeklyPanel.SetActive(true);

        // The weekly panel has no overflow slot. An index out of range is neither animated nor
        // cleared.
        if(_claimedWeeklyDailyReward > 0 && _claimedWeeklyDailyReward <= WeeklyRewards.Length)
        {
            StartCoroutine(WeeklyRewards[_claimedWeeklyDailyReward - 1].ShowClaimedAnimation());
            _claimedWeeklyDailyReward = 0;;
        }
    }

    private void hideAllPanels()
    {
        MonthlyPanel.SetActive(false);
        WeeklyPanel.SetActive(false);
    }

    private void populateRewards()
    {
        for(int i = 0; i < MonthlyRewards.Length; ++i)
        {
            // A slot with no matching bonus, or any slot when there is no monthly data, is hidden.
            if(Managers.LoginBonus.MonthlyLoginBonus != null && i < Managers.LoginBonus.MonthlyLoginBonus.Bonuses.Count)
            {
                MonthlyRewards[i].gameObject.SetActive(true);
                MonthlyRewards[i].init(Managers.LoginBonus.MonthlyLoginBonus.Bonuses[i], _claimedMonthlyDailyReward);
            }
            else
            {
                MonthlyRewards[i].gameObject.SetActive(false);
            }
        }

        if(Managers.LoginBonus.MonthlyLoginBonus != null && Managers.LoginBonus.MonthlyLoginBonus.Bonuses.Count > MonthlyRewards.Length)
        {
            RestOfMonthReward.gameObject.SetActive(true);
            // Shows the first bonus after the slots with slot count + 1 as the second argument.
            // For example, 28 slots give Bonuses[28] and 29.
            RestOfMonthReward.init(Managers.LoginBonus.MonthlyLoginBonus.Bonuses[MonthlyRewards.Length], MonthlyRewards.Length + 1);
        }
        else
        {
            RestOfMonthReward.gameObject.SetActive(false);
        }

        for(int i = 0; i < WeeklyRewards.Length; ++i)
        {
            if(Managers.LoginBonus.WeeklyLoginBonus != null && i < Managers.LoginBonus.WeeklyLoginBonus.Bonuses.Count)
            {
                WeeklyRewards[i].gameObject.SetActive(true);
                // Same pattern as the monthly slots, using the weekly claimed index.
                WeeklyRewards[i].init(Managers.LoginBonus.WeeklyLoginBonus.Bonuses[i], _claimedWeeklyDailyReward);
            }
            else
            {
                WeeklyRewards[i].gameObject.SetActive(false);
            }
        }
    }
}
