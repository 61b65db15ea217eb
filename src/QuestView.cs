/*
 * Renders one quest as a UI row. initialize fills the icon, lock, checkmark, dialog badge, title,
 * description, progress bar, new-quest flag and reward icons from a ServiceAchievementData, and
 * records it as model and questID. The seconds left are read from the achievement manager in
 * initialize, read again in Start, and counted down in Update, which redraws the daily timer when
 * the whole-second value drops. ShowInfo either shows an expired message or passes questID to the
 * callback stored by SetOnShowInfo, so that callback must be set for taps to open anything.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LanviMex.Utils;


public class QuestView : MonoBehaviour
{

	/// <summary>
	/// Prefabs instantiated into Rewards slots by initialize; each must carry the components
	/// initialize looks up in its children (a TextMeshPro label, a tk2dSprite for packs and cards,
	/// AssetPrefab or CardFragment for items).
	/// </summary>
	public GameObject CardPrefab;
	public GameObject PackPrefab;
	public GameObject XPPrefab;
	public GameObject InkPrefab;
	public GameObject SoftCurrencyPrefab;
	public GameObject HardCurrencyPrefab;
	public GameObject ItemPrefab;
	public GameObject MythicFragmentPrefab;
	public tk2dSlicedSprite Frame;
	public tk2dSlicedSprite SubQuestIndicator;
	public tk2dSprite Icon;
	public GameObject Lock;
	public GameObject Checkmark;
	public GameObject HasDialog;
	public TMPro.TextMeshPro TitleText;
	public GameObject TimerFrame;
	public TMPro.TextMeshPro TimerText;
	public TMPro.TextMeshPro DescriptionText;
	public tk2dUIProgressBar Progress;
	public GameObject NewQuestIcon;
	/// <summary>
	/// Parent slots for reward icons; their count caps how many rewards are shown, and their
	/// children are destroyed on each initialize.
	/// </summary>
	public GameObject[] Rewards;

	private CardViewFull cardReward;
	/// <summary>
	/// Receives questID when the row is tapped, unless the quest is a daily whose time has run out.
	/// </summary>
	private Action<int> _OnShowInfo;
	private ServiceAchievementData _questData;
	/// <summary>
	/// Seconds left as a float so Update can subtract frame time; zero or less stops the countdown
	/// and counts as expired.
	/// </summary>
	private float questTimeRemaining;

	public int questID { get; private set; }
	public ServiceAchievementData model { get; private set; }
	public bool isNewQuest { get; private set; }


	private void Start()
	{
		// Start can run after initialize, so when a quest is already set the time is re-read here
		// rather than kept from initialize.
		if (_questData != null)
		{
			questTimeRemaining = Managers.Achievement.GetAchievementTimeLeft(_questData.AchievementID);
			RefreshCountdownDisplay();
		}
	}

	private void Update()
	{
		if (questTimeRemaining <= 0)
			return;

		questTimeRemaining -= Time.deltaTime;

		// If the number of seconds rounded down has changed, refresh the display
		if ((Mathf.Floor(questTimeRemaining - Time.deltaTime) < Mathf.Floor(questTimeRemaining)))
		{
			RefreshCountdownDisplay();
		}
	}

	/// <summary>
	/// Shows the timer frame only for daily quests and fills it in; it returns early when no quest
	/// is set or the timer objects are not assigned.
	/// </summary>
	private void RefreshCountdownDisplay()
	{
		if (_questData == null || TimerFrame == null || TimerText == null)
			return;

		TimerFrame.SetActive(_questData.IsDaily);

		if (_questData.IsDaily)
		{
			if (questTimeRemaining <= 0)
			{
				TimerText.color = Color.red;
				TimerText.text = LocalizationUtil.LocalizeUI("Expired");
			}
			else
			{
				// For 93784 seconds TimeSpan gives 1 day 2 h 3 min 4 s; TotalHours keeps the day
				// in the hour count, so the text reads 26:03:04.
				TimeSpan time = TimeSpan.FromSeconds(questTimeRemaining);

				// When the hours, minutes and seconds parts are all zero, the text is Expired
				// instead of a clock.
				if (time.Hours == 0 && time.Minutes == 0 && time.Seconds == 0)
				{
					TimerText.text = LocalizationUtil.LocalizeUI("Expired");
				}
				else
				{
					TimerText.text = string.Format("{0:D2}:{1:D2}:{2:D2}", (int)time.TotalHours, time.Minutes, time.Seconds);
				}

				// The colour comes from the Hours component (0 to 23): under 2 gives red, 2 to
				// under 12 gives yellow, and 12 or more gives white.
				if (time.Hours < 12)
				{
					if (time.Hours < 2)
					{
						TimerText.color = Color.red;
					}
					else
					{
						TimerText.color = Color.yellow;
					}
				}
				else
				{
					TimerText.color = Color.white;
				}
			}
		}
	}

	/// <summary>
	/// Looks up the quest by ID and shows its current progress.
	/// </summary>
	public void initialize(int QuestID)
	{
		initialize(Managers.Achievement.GetAchievement(QuestID));
	}

	/// <summary>
	/// With showPreviousProgress the bar starts at the previously recorded value, so a later
	/// AnimateProgress can tween it up to data.Progress.
	/// </summary>
	public void initialize(ServiceAchievementData data, bool showPreviousProgress = false)
	{
		_questData = data;

		// data is dereferenced from here on, so a null quest throws.
		questTimeRemaining = Managers.Achievement.GetAchievementTimeLeft(_questData.AchievementID);

		Managers.Sprite.LoadSprite(Icon, data.Icon, data.BundleID);
		Icon.color = data.IsLocked ? Color.gray : Color.white;

		if (Lock != null)
		{
			Lock.SetActive(data.IsLocked);
		}

		if (Checkmark != null)
		{
			// The checkmark shows only when progress exactly equals the maximum.
			Checkmark.SetActive(data.Progress == data.MaxProgress);
		}

		if (HasDialog != null)
		{
			// The dialog badge shows for a non-daily quest that has a start or end dialog not yet
			// displayed.
			var hasNewStartDialog = (Managers.Achievement.HasDialog(data.AchievementID, "start")) && (!Managers.Achievement.HasDisplayedDialog(data.AchievementID, "start"));
			var hasNewEndDialog = (Managers.Achievement.HasDialog(data.AchievementID, "end")) && (!Managers.Achievement.HasDisplayedDialog(data.AchievementID, "end"));

			HasDialog.SetActive(!data.IsDaily && (hasNewStartDialog || hasNewEndDialog));
		}

		TitleText.text = data.Name;
		DescriptionText.text = data.Desc;

		Progress.MaxValue = data.MaxProgress;

		if (showPreviousProgress)
		{
			Progress.Value = Managers.Achievement.GetPreviousProgressForAchievement(data.AchievementID);
		}
		else
		{
			
			Progress.Value = data.Progress;
		}

		// Hide progress text on single progress quests
		if (data.MaxProgress == 1)
		{
			if (Progress.progressText != null)
			{
				Progress.progressText.gameObject.SetActive(false);
			}
		}
		else
		{
			if (Progress.progressText != null)
			{
				Progress.progressText.gameObject.SetActive(true);
			}
		}

		// START NEW
		isNewQuest = Managers.Achievement.IsUnseenAchievement(data.AchievementID);
		// PROGRESS NEW
		isNewQuest = isNewQuest || Managers.Achievement.IsUnseenProgress(data.AchievementID);

		// QUEST COMPLETE OVERRIDE
		if (data.Status == 2)
		{
			isNewQuest = false;
		}

		if (NewQuestIcon != null)
		{
			NewQuestIcon.SetActive(isNewQuest);
		}

		questID = data.ID;
		model = data;

		// slot is the next free Rewards index. Each reward kind present takes one slot and
		// advances it, so the order below decides which rewards drop out. With three slots, a
		// reward of XP, soft currency, a pack and a card shows only XP, soft currency and the
		// pack.
		int slot = 0;

		// Remove rewards placed by an earlier initialize
		for (int r = 0; r < Rewards.Length; r++)
		{
			Rewards[r].transform.DestroyChildren();
		}

		// Create rewards section
		if (data.Reward.XP > 0 && slot < Rewards.Length)
		{
			GameObject reward = Instantiate(XPPrefab);
			reward.transform.SetParent(Rewards[slot].transform, false);
			reward.GetComponentInChildren<TMPro.TextMeshPro>().text = "+" + data.Reward.XP;
			slot++;
		}

		if (data.Reward.SoftCurrency > 0 && slot < Rewards.Length)
		{
			GameObject reward = Instantiate(SoftCurrencyPrefab);
			reward.transform.SetParent(Rewards[slot].transform, false);
			reward.GetComponentInChildren<TMPro.TextMeshPro>().text = "+" + data.Reward.SoftCurrency;
			slot++;
		}
		if (data.Reward.HardCurrency > 0 && slot < Rewards.Length)
		{
			GameObject reward = Instantiate(HardCurrencyPrefab);
			reward.transform.SetParent(Rewards[slot].transform, false);
			reward.GetComponentInChildren<TMPro.TextMeshPro>().text = "+" + data.Reward.HardCurrency;
			slot++;
		}

		if (data.Reward.SalvagePoints > 0 && slot < Rewards.Length)
		{
			GameObject reward = Instantiate(InkPrefab);
			reward.transform.SetParent(Rewards[slot].transform, false);
			reward.GetComponentInChildren<TMPro.TextMeshPro>().text = "+" + data.Reward.SalvagePoints;
			slot++;
		}

		if (data.Reward.Pack > 0 && slot < Rewards.Length)
		{
			// Falls back to the default pack icon when the store has no such item or its icon is
			// empty.
			string pack = "icon_pack1";
			ServiceStoreItemData packData = Managers.Store.GetStoreItemByID(data.Reward.Pack);
			if (packData != null && packData.Icon != string.Empty)
			{
				pack = packData.Icon;
			}
			GameObject reward = Instantiate(PackPrefab);
			reward.transform.SetParent(Rewards[slot].transform, false);
			reward.GetComponentInChildren<tk2dSprite>().SetSprite(pack);
			slot++;
		}

		if (data.Reward.StarterPack > 0 && slot < Rewards.Length)
		{
			string pack = "icon_pack1";
			GameObject reward = Instantiate(PackPrefab);
			reward.transform.SetParent(Rewards[slot].transform, false);
			reward.GetComponentInChildren<tk2dSprite>().SetSprite(pack);
			slot++;
		}

		if (data.Reward.Cards.Count > 0 && slot < Rewards.Length)
		{
			// Only the first card sets the icon, with its rarity appended to a fixed prefix, so
			// rarity 3 gives icon_card_003. Several cards share that one icon, labelled with their
			// count, such as x3.
			string card = "icon_card_001";
			int cardId = data.Reward.Cards[0].ID;
			LanviMex.Data.Card cardData = Managers.Card.GetCardByID(cardId);
			if (cardData != null)
			{
				card = "icon_card_00" + cardData.Rarity;
			}
			GameObject cardReward = Instantiate(CardPrefab);
			cardReward.transform.SetParent(Rewards[slot].transform, false);
			cardReward.GetComponentInChildren<tk2dSprite>().SetSprite(card);
			cardReward.GetComponentInChildren<TMPro.TextMeshPro>().text = data.Reward.Cards.Count > 1 ? "x" + data.Reward.Cards.Count : string.Empty;
			slot++;
		}

		// Each reward item takes its own slot; items beyond the last slot are not shown.
		for (int i = 0; i < data.Reward.Items.Count; i++)
		{
			if (slot < Rewards.Length)
			{
				int rewardItemId = data.Reward.Items[i].ItemID;
				ServiceItemData rewardItem = Managers.Items.GetItem(rewardItemId);

				GameObject reward;

				// A mythic fragment uses the fragment prefab, initialized with the card whose ID
				// equals the item's ID; any other item loads its AssetPrefab into the item prefab.
				if (rewardItem.IsMythicFragment == true)
				{

					reward = Instantiate(MythicFragmentPrefab);

					CardFragment fragmentComponent = reward.GetComponentInChildren<CardFragment>();

					LanviMex.Data.Card fragmentCard = Managers.Card.GetCardByID(rewardItem.ItemID);

					fragmentComponent.initialize(fragmentCard);
				}
				else
				{
					reward = Instantiate(ItemPrefab);
					reward.GetComponentInChildren<AssetPrefab>().LoadAsset(rewardItem.AssetPrefab, "Prefabs/", "Prefabs/LoadWheel");
				}

				reward.transform.SetParent(Rewards[slot].transform, false);
				reward.GetComponentInChildren<TMPro.TextMeshPro>().text = "+" + data.Reward.Items[i].Number;
				slot++;
			}
		}
	}

	/// <summary>
	/// Tweens the bar from its current value to the quest's current progress; it pairs with
	/// initialize(data, true).
	/// </summary>
	public void AnimateProgress()
	{
		StartCoroutine(Progress.ValueTo(_questData.Progress, 1, 0.1f));
	}

	public void SetOnShowInfo(Action<int> onShowInfo)
	{
		_OnShowInfo = onShowInfo;
	}

	/// <summary>
	/// Records the first-click analytics event, then shows a message instead of opening info when a
	/// daily quest has expired.
	/// </summary>
	public void ShowInfo()
	{

		TrackFirstClick("quest_toast");

		if (_questData.IsDaily && questTimeRemaining <= 0)
		{
			Managers.Popup.Message(LocalizationUtil.getLocalizedString("Messages/Quest Expired Message", string.Empty), null, null, 4f, 0f, 600f, 208f);
		}
		else
		{
			if (_OnShowInfo != null)
			{
				_OnShowInfo(questID);
			}
		}
	}

	protected void TrackFirstClick(string clickTarget)
	{
		// The tutorial_click preference lets this event fire at most once. It is also skipped
		// while a tutorial is active or when TutorialSetting is 1.
		bool has_clicked_a_quest = PlayerPrefs.GetInt("tutorial_click", 0) == 1; // only checks once
		if (has_clicked_a_quest || Managers.Tutorial.IsActive || Managers.Player.TutorialSetting == 1)
		{
			return;
		}

		PlayerPrefs.SetInt("tutorial_click", 1);
		Managers.Analytics.SendBasicEvent("nav_actions",
			new System.Collections.Generic.Dictionary<string, object>() { 
			{"nav_element_name", clickTarget},
			{"origin", "tutorial_end"},
			{"result", "navigation"}
		}
		);
	}
}
