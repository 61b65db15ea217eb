/*
 * Runs the research screen: it routes clicks on the research slots and the single mastery slot to
 * a popup or a server request, chosen by each slot's status. Start loads the reusable popups once,
 * so the click handlers and tutorial actions need Start to have run first. Requests go through
 * Managers.Combo and answer in callbacks that refresh the slot, animate its door and show a
 * completion popup. Touch input is switched off for each request or animation and back on in its
 * callback. Two tutorial ids decide whether achievements auto-show and let tutorial actions drive
 * the same click handlers as the player.
 */
using UnityEngine;
using System;
using System.Collections;
using LanviMex.Data;
using LanviMex.Utils;

public class ResearchSceneController : MonoBehaviour
{
	public Transform Background;
	public Animator IslandAnimator;
	public ResearchSlot[] ResearchSlots;
	public MasterySlot MasterySlot;
	
	public GameObject ResearchCompletePopupPrefab;
	public GameObject ResearchProgressPopupPrefab;
	public GameObject ResearchPopupPrefab;
	public GameObject MasteryCompletePopupPrefab;
	public GameObject MasteryProgressPopupPrefab;
	public GameObject MasteryPopupPrefab;
	
	/// <summary>
	/// Cached popup instances kept alive between shows by DontDestroyOnHide; each click
	/// re-initialises and re-shows them rather than loading new ones.
	/// </summary>
	private ResearchPopup _researchPopup;
	private ResearchProgressPopup _researchProgressPopup;
	private MasteryPopup _masteryPopup;
	private MasteryProgressPopup _masteryProgressPopup;
	
	public const int RESEARCH_TUTORIAL_1_ID = 200;
	public const int RESEARCH_TUTORIAL_2_ID = 201;
	
	/// <summary>
	/// Set to true after the first accepted gem confirmation and never reset in this class, so
	/// later rushes of the same kind skip the prompt for as long as this controller lives.
	/// </summary>
	private bool _gemsConfirmedForResearch = false;
	private bool _gemsConfirmedForMastery = false;
	/// <summary>
	/// Proxies the global screen flag, so setting it blocks or allows input for the whole app, not
	/// only this scene.
	/// </summary>
	private bool touchEnabled
	{
		get { return Managers.Screen.TouchEnabled; }
		set { Managers.Screen.TouchEnabled = value; }
	}
			
	void Awake()
	{
		// The listeners added here are removed in OnDestroy; both lists must stay in step, or a
		// message can reach a destroyed controller.
		Messenger.AddListener("SCREEN_TRANSITION_IN", ScreenTransitionIn);
		Messenger.AddListener("SCREEN_TRANSITION_OUT", ScreenTransitionOut);
		Messenger.AddListener("SCREEN_INITIALIZED", OnScreenInitialized);
		Messenger.AddListener("SCREEN_LOADED", OnScreenLoaded);
		Messenger.AddListener("TUTORIAL_DEACTIVATED", EndTutorial);
		Messenger<TutorialAction>.AddListener("TUTORIAL_ACTION", OnTutorialAction);
		Messenger.AddListener("BACK_BUTTON_PRESSED", GoBack);
	
		// A player who finished part 1 but not part 2 gets part 2 marked complete on entry, so
		// part 2 only runs when EndTutorial starts it in the same visit.
		if (Managers.Tutorial.IsTutorialComplete(RESEARCH_TUTORIAL_1_ID) && !Managers.Tutorial.IsTutorialComplete(RESEARCH_TUTORIAL_2_ID))
		{
			Managers.Tutorial.AutoCompleteTutorial(RESEARCH_TUTORIAL_2_ID);
		}
	}

	void Start()
	{
		// Set island animator
		IslandAnimator.Play("Far");

		// Load popups
		_researchPopup = Managers.Popup.Load<ResearchPopup>(ResearchPopupPrefab);
		_researchPopup.DontDestroyOnHide = true;
		_researchPopup.SetOnStartResearch(OnStartResearch);
		_researchPopup.SetOnInstantResearch(OnInstantResearch);

		_researchProgressPopup = Managers.Popup.Load<ResearchProgressPopup>(ResearchProgressPopupPrefab);
		_researchProgressPopup.DontDestroyOnHide = true;

		_masteryPopup = Managers.Popup.Load<MasteryPopup>(MasteryPopupPrefab);
		_masteryPopup.DontDestroyOnHide = true;
		// Fires the tutorial event on every show of the mastery popup, not only during a tutorial.
		_masteryPopup.setOnAfterShow((Popup a) => {
			Managers.Tutorial.EventTriggered("masteryPopupOpened");
		});
		_masteryPopup.SetOnStartMastery(OnStartMastery);

		_masteryProgressPopup = Managers.Popup.Load<MasteryProgressPopup>(MasteryProgressPopupPrefab);
		_masteryProgressPopup.DontDestroyOnHide = true;
		
		// Click functions for slots	
		foreach(ResearchSlot slot in ResearchSlots)
		{
			slot.OnClick = OnResearchSlotClick;
		}
		MasterySlot.OnClick = OnMasterySlotClick;
		
		// Set bg size
		Background.localScale = Vector3.one * 0.8f;

		// Disable achievements from showing until tutorial is complete
		if (!Managers.Tutorial.IsTutorialComplete(RESEARCH_TUTORIAL_2_ID))
		{
			// Auto-shown achievements stay off until EndTutorial or a completion callback sets the
			// flag back to true.
			Managers.Achievement.AutoShowCompleted = false;
		}
	}
	
	void OnDestroy()
	{
		Messenger.RemoveListener("SCREEN_TRANSITION_IN", ScreenTransitionIn);
		Messenger.RemoveListener("SCREEN_TRANSITION_OUT", ScreenTransitionOut);
		Messenger.RemoveListener("SCREEN_INITIALIZED", OnScreenInitialized);
		Messenger.RemoveListener("SCREEN_LOADED", OnScreenLoaded);
		Messenger.RemoveListener("BACK_BUTTON_PRESSED", GoBack);
		Messenger.RemoveListener("TUTORIAL_DEACTIVATED", EndTutorial);
		Messenger<TutorialAction>.RemoveListener("TUTORIAL_ACTION", OnTutorialAction);
	}

	private void OnScreenInitialized()
	{
		
	}

	private void OnScreenLoaded()
	{
		touchEnabled = true;
		// Touch comes back on only once the screen has loaded; SCENE_READY is sent after that.
		Messenger.Broadcast("SCENE_READY");
	}

	private void ScreenTransitionIn()
	{
		touchEnabled = false;
		StartCoroutine(TransitionInAnimation());
	}

	private void ScreenTransitionOut()
	{
		touchEnabled = false;
		StartCoroutine(TransitionOutAnimation());
	}
	
	private IEnumerator TransitionInAnimation()
	{
		IslandAnimator.Play("In");
		
		Go.addTween(new GoTween(Background, 0.6f, new GoTweenConfig()
			.scale(Vector3.one)
			.setEaseType(GoEaseType.CubicInOut)));
		
		// Waits for the tween's 0.6 s so the coroutine ends when the scale reaches 1.
		yield return new WaitForSeconds(0.6f);
	}
	
	private IEnumerator TransitionOutAnimation()
	{
		IslandAnimator.Play("Out");
		
		Go.addTween(new GoTween(Background, 0.6f, new GoTweenConfig()
			.scale(Vector3.one * 0.8f)
			.setEaseType(GoEaseType.CubicInOut)));
		
		yield return new WaitForSeconds(0.6f);
	}

	/// <summary>
	/// Called when a tutorial is deactivated: if part 1 is done and part 2 is not, part 2 starts;
	/// otherwise achievements resume auto-showing.
	/// </summary>
	private void EndTutorial()
	{
		if (Managers.Tutorial.IsTutorialComplete(RESEARCH_TUTORIAL_1_ID) && !Managers.Tutorial.IsTutorialComplete(RESEARCH_TUTORIAL_2_ID))
		{
			StartCoroutine(StartResearchTutorialPart2());
		}
		else
		{
			// Resume achievements
			Managers.Achievement.AutoShowCompleted = true;
		}
	}

	private IEnumerator StartResearchTutorialPart2()
	{
		// After a one-second pause, touch is re-enabled and the researchInProgress event lets the
		// tutorial continue.
		yield return new WaitForSeconds(1f);
		touchEnabled = true;
		Managers.Tutorial.EventTriggered("researchInProgress");
	}
	
	/// <summary>
	/// Maps tutorial action names onto the normal handlers; unknown names are ignored. openResearch
	/// and openResearchProgress both click slot 0 and rely on its current status to pick the empty
	/// or in-progress popup.
	/// </summary>
	private void OnTutorialAction(TutorialAction action)
	{
		switch(action.Name)
		{
			case "openResearch":
				OnResearchSlotClick(ResearchSlots[0]);
				break;
			case "startResearch":
				_researchPopup.StartResearch();
				break;
			case "openResearchProgress":
				OnResearchSlotClick(ResearchSlots[0]);
				break;
			case "finishResearch":
				// Uses whatever slot index the progress popup was last initialised with.
				TutorialRushResearch(_researchProgressPopup.Index);
				break;
			case "showMasteryPopup":
				_masteryPopup.Init().Show();
				break;
		}
	}
	
	public void GoBack()
	{
		Managers.Screen.NavigateTo(TScreen.Home);
	}
		
	public void OnResearchSlotClick(ResearchSlot slot)
	{
		// Tapping a completed slot after part 1 marks part 2 complete, so the tutorial does not
		// run it again.
		if (slot.Status == ResearchSlot.ResearchStatus.complete && Managers.Tutorial.IsTutorialComplete(RESEARCH_TUTORIAL_1_ID) && !Managers.Tutorial.IsTutorialComplete(RESEARCH_TUTORIAL_2_ID))
		{
			Managers.Tutorial.AutoCompleteTutorial(RESEARCH_TUTORIAL_2_ID);
		}
		
		// refresh slot because research states are based on time
		slot.Refresh();
		
		// The branch is chosen from the status after the refresh above.
		switch(slot.Status)
		{
			case ResearchSlot.ResearchStatus.locked:
				Managers.Popup.Message(LocalizationUtil.LocalizeMessage("This feature is coming soon...", "Coming Soon Message"));
				break;
				
			case ResearchSlot.ResearchStatus.empty:
				if (Managers.Tutorial.IsActive)
				{
					// This after-show hook is only registered while a tutorial is active.
					_researchPopup.setOnAfterShow((Popup a) => {
						Managers.Tutorial.EventTriggered("researchOpened");
					});
				}
				
				_researchPopup.Index = slot.Index;
				// Slots numbered past the player's allowance open as premium; for example, with
				// MaxResearchSlots 2, index 3 is premium and index 2 is not.
				bool isPremium = slot.Index > Managers.Player.MaxResearchSlots;
				_researchPopup.Init(isPremium).Show();
				break;
				
				case ResearchSlot.ResearchStatus.inProgress:
				_researchProgressPopup.Init(slot.Index);
				// The finish-now handler is replaced on each open, so it always captures the slot
				// the popup was initialised with.
				_researchProgressPopup.setOnFinishNow((int slotIndex) => {
					if (!_gemsConfirmedForResearch)
					{
						// During a tutorial the confirmation shows a cost of 0; otherwise the cost
						// is worked out from the time left on that slot.
						int remainingCost = (Managers.Tutorial.IsActive) ? 0 : Managers.Store.GetFinishNowCost(Managers.Combo.GetResearchTimeLeft(slotIndex));
						RechargePopup confirmPopup = Managers.Popup.Load<RechargePopup>().Init(LocalizationUtil.LocalizeMessage("Are you sure you want to use gems?", "Instant Research Confirm Title"), LocalizationUtil.LocalizeUI("Research"), remainingCost, () => {
							_gemsConfirmedForResearch = true;
							RushResearch(slotIndex);
						});
						confirmPopup.Show();
					}
					else
					{
						RushResearch(slotIndex);
					}
				});
				_researchProgressPopup.Show();
				break;
				
			case ResearchSlot.ResearchStatus.complete:
				CompleteResearch(slot);
				break;
		}
	}
	
	/// <summary>
	/// Tutorial version of the rush, with no currency check. On success it hides the progress
	/// popup, and the one-shot hide hook then finds the slot with the matching index and completes
	/// it. If no slot matches, the hook falls back to ResearchSlots[0].
	/// </summary>
	private void TutorialRushResearch(int slotIndex)
	{
		Managers.Combo.TutorialRushResearch(slotIndex, (RushComboResearchResponse response) => {
			if (response.Response.Result)
			{
				_researchProgressPopup.setOnHide((Popup a) => {
					ResearchSlot rushedSlot = ResearchSlots[0];
					foreach (ResearchSlot slot in ResearchSlots)
					{
						if (slot.Index == slotIndex)
						{
							rushedSlot = slot;
							break;
						}
					}
					StartCoroutine(CompleteResearchAfterRush(rushedSlot));
					// Clears itself so later hides of the shared popup do not complete research
					// again.
					_researchProgressPopup.setOnHide(null);
				});
				_researchProgressPopup.Hide();
			}
		});
	}
	
	/// <summary>
	/// Works out the gem cost from the current time left, then rushes only if the player's hard
	/// currency covers it. The completion hook is installed only on a successful response, but the
	/// progress popup is hidden after either answer.
	/// </summary>
	private void RushResearch(int slotIndex)
	{
		int remainingResearchTime = Managers.Combo.GetResearchTimeLeft(slotIndex);
		int remainingCost = Managers.Store.GetFinishNowCost(remainingResearchTime);
		if (Managers.Player.HardCurrency >= remainingCost)
		{
			Managers.Combo.RushResearch(slotIndex, (RushComboResearchResponse response) => {
				if (response.Response.Result)
				{
					_researchProgressPopup.setOnHide((Popup a) => {
						ResearchSlot rushedSlot = ResearchSlots[0];
						foreach (ResearchSlot slot in ResearchSlots)
						{
							if (slot.Index == slotIndex)
							{
								rushedSlot = slot;
								break;
							}
						}
						StartCoroutine(CompleteResearchAfterRush(rushedSlot));
						_researchProgressPopup.setOnHide(null);
					});					
				}
				_researchProgressPopup.Hide();
			});
		}
		else
		{
			string title = LocalizationUtil.getLocalizedString("Messages/Not Enough Gems", "Not Enough Gems");
			string message = LocalizationUtil.getLocalizedString("Messages/Not Enough Gems Research Message", "Get more gems to finish this research.");
			string getGemsLabel = LocalizationUtil.getLocalizedString("UI Text/Get Gems", string.Empty);
			// Not enough gems: a call-to-action popup is shown, and if its action is taken, the
			// shop opens only after that popup hides.
			CallToActionPopup popup = Managers.Popup.Load<CallToActionPopup>();
			popup.Init(title, message, getGemsLabel, null, "HardCurrencyIconLarge");
			popup.setOnAction((CallToActionPopup x) => {
				popup.setOnHide((Popup a) => {
					Managers.Popup.Shop(2, "shop", "home_screen").Show();
				});
			});
			popup.Show();
			
			// Hiding and then ShowOrQueue puts the progress popup back in line behind the gems
			// popup.
			_researchProgressPopup.Hide();
			_researchProgressPopup.ShowOrQueue();
		}		
	}
	
	/// <summary>
	/// Refreshes the slot so it reads as complete, gives the door a one-second pause with input
	/// blocked, then runs the normal completion path.
	/// </summary>
	private IEnumerator CompleteResearchAfterRush(ResearchSlot slot)
	{
		touchEnabled = false;
		slot.Refresh();
		yield return new WaitForSeconds(1f);
		CompleteResearch(slot);
	}
	
	/// <summary>
	/// Input is blocked until the server answers. On success, only the slot whose index matches is
	/// refreshed. Its door closes only if it now reads in progress; then either the tutorial is
	/// told and input is blocked again, or an ad-boost popup is offered when ads remain.
	/// </summary>
	private void OnStartResearch(int Card1ID, int Card2ID, int Index)
	{
		touchEnabled = false;		

		// start research by sending request to service controller
		Managers.Combo.StartResearch(Card1ID, Card2ID, Index, (ResearchComboResponse response) => {
			
			touchEnabled = true;
			if (response.Response.Result)
			{
				// refresh slots		
				for(int i=0;i<ResearchSlots.Length;i++)
				{
					if (ResearchSlots[i].Index == Index)
					{
						ResearchSlots[i].Refresh();
						
						if (ResearchSlots[i].Status == ResearchSlot.ResearchStatus.inProgress)
						{
							// play animation for door
							ResearchSlots[i].CloseDoor();
							
							if (Managers.Tutorial.IsActive)
							{
								touchEnabled = false;
								Managers.Tutorial.EventTriggered("researchStarted");
							}
							else if (Managers.Player.UserData.ResearchAdAvailable > 0)
							{
								showAdBoostPopup(ResearchSlots[i]);
							}
						}
					}
				}
			}	
		});
	}
	
	/// <summary>
	/// The door closes first, and only in its callback are the loading popup shown and the instant
	/// request sent. The door reopens once the reply arrives, and the completion popup follows only
	/// on success. Achievements are suppressed for the whole sequence and resumed in either case.
	/// </summary>
	private void OnInstantResearch(int Card1ID, int Card2ID, int Index)
	{
		touchEnabled = false;
		// refresh slots		
		foreach(ResearchSlot slot in ResearchSlots)
		{
			if (slot.Index == Index)
			{
				slot.CloseDoor(delegate(ResearchSlot a) {
					// show loading
					LoadingPopup loading = Managers.Popup.Loading(LocalizationUtil.getLocalizedString("UI Text/Processing", "Processing..."));
	
					// automatically combine these cards
					Managers.Achievement.AutoShowCompleted = false;
					Managers.Combo.InstantResearch(Card1ID, Card2ID, Index, (CompleteResearchResponse response) => {
						
						loading.Hide();
						touchEnabled = true;
						
						// Open door
						slot.OpenDoor(delegate(ResearchSlot b) {
							if (response.Response.Result)
							{
								// The result combo is looked up from the two card ids, since the
								// response only carries its new stats.
								Combo combo = Managers.Combo.GetComboResult(Card1ID, Card2ID);
								showResearchCompletePopup(new ServiceComboCardData(combo, response.NewComboStats), slot);
								
								Managers.Achievement.recordComboResearch(Managers.Combo.ResearchedComboCount);
							}
							// Resume achievements
							Managers.Achievement.AutoShowCompleted = true;
						});
						
					});
					
				});
				// Stops at the first slot with the matching index.
				break;
			}
		}
	}
	
	/// <summary>
	/// Returns early with a warning when no researched combo is stored for the slot. The combo is
	/// read before the request so the popup can pair it with the new stats from the response. The
	/// sound and door animation play whether or not the server reports success.
	/// </summary>
	private void CompleteResearch(ResearchSlot slot)
	{
		Combo combo = Managers.Combo.GetResearchedCombo(slot.Index);
		if (combo == null)
		{
			Debug.LogWarning("CompleteResearch called on empty");
			return;
		}

		touchEnabled = false;
		
		LoadingPopup loading = Managers.Popup.Loading(LocalizationUtil.getLocalizedString("UI Text/Processing", "Processing..."));
		Managers.Achievement.AutoShowCompleted = false;
		Managers.Combo.CompleteResearch(slot.Index, (CompleteResearchResponse response) => {

			Managers.Audio.PlaySound("Research/cardbabies_finish_research");
			
			slot.OpenDoor(delegate(ResearchSlot s) {

				// hide loading
				loading.Hide();

				touchEnabled = true;
				
				if (response.Response.Result)
				{
					showResearchCompletePopup(new ServiceComboCardData(combo, response.NewComboStats), slot);
					
					Managers.Achievement.recordComboResearch(Managers.Combo.ResearchedComboCount);
				}
				
				// Resume achievements
				Managers.Achievement.AutoShowCompleted = true;
			});

		});
	}
	
	/// <summary>
	/// Refreshes every slot when the popup shows, so the slot behind it reflects the finished
	/// research. On hide it only tells an active tutorial that research finished.
	/// </summary>
	private void showResearchCompletePopup(ServiceComboCardData combo, ResearchSlot slot)
	{
		ResearchCompletePopup popup = Managers.Popup.Load<ResearchCompletePopup>(ResearchCompletePopupPrefab).Init(combo, slot.Index);
		popup.setOnShow((Popup a) => {
			// refresh slots
			for (int i = 0; i < ResearchSlots.Length; i++)
			{
				ResearchSlots[i].Refresh();
			}
		});
		popup.setOnHide((Popup a) => {
			if (Managers.Tutorial.IsActive)
			{
				Managers.Tutorial.EventTriggered("researchFinished");
			}
		});
		popup.Show();
	}
	
	private void showAdBoostPopup(ResearchSlot Slot)
	{
		ResearchAdBoostPopup popup = Managers.Popup.Load<ResearchAdBoostPopup>().Init(Slot);
		popup.Show();
	}
	
	/// <summary>
	/// Locked slots explain the level requirement when mastery is enabled in config and show a
	/// coming-soon message otherwise. Empty slots open the mastery popup, in-progress slots offer a
	/// finish-now, and complete slots are collected.
	/// </summary>
	public void OnMasterySlotClick(MasterySlot slot)
	{
		switch(slot.Status)
		{
			case MasterySlot.MasteryStatus.locked:
				if (Managers.Player.ConfigData.ComboMasteryEnabled)
				{
					string message = LocalizationUtil.LocalizeMessage("Complete Quests to reach Level {x} and unlock the {y} Mode.", "Feature Locked Message");
					// {x} is replaced with the configured unlock level for combomastery and {y}
					// with its localized name.
					message = message.Replace("{x}", Managers.Player.ConfigData.FeatureLockLevel("combomastery").ToString());
					string name = LocalizationUtil.LocalizeUI("combomastery");
					message = message.Replace("{y}", name);
					Managers.Popup.Message(message);
				}
				else
				{
					Managers.Popup.Message(LocalizationUtil.LocalizeMessage("This feature is coming soon...", "Coming Soon Message"));
				}
				break;
				
			case MasterySlot.MasteryStatus.empty:
				_masteryPopup.Init().Show();
				break;
				
			case MasterySlot.MasteryStatus.inProgress:
				_masteryProgressPopup.Init();
				// Same confirm-once flow as research, but with no slot index; the cost comes from
				// the single mastery timer.
				_masteryProgressPopup.setOnFinishNow(() => {
					if (!_gemsConfirmedForMastery)
					{
						int remainingCost = (Managers.Tutorial.IsActive) ? 0 : Managers.Store.GetFinishNowCost(Managers.Combo.GetMasteryTimeLeft());
						RechargePopup confirmPopup = Managers.Popup.Load<RechargePopup>().Init(LocalizationUtil.LocalizeMessage("Are you sure you want to use gems?", "Instant Research Confirm Title"), LocalizationUtil.LocalizeUI("Mastery"), remainingCost, () => {
							_gemsConfirmedForMastery = true;
							RushMastery();
						});
						confirmPopup.Show();
					}
					else
					{
						RushMastery();
					}
				});
				_masteryProgressPopup.Show();
				break;
				
			case MasterySlot.MasteryStatus.complete:
				CompleteMastery(slot);
				break;
		}
	}
	
	/// <summary>
	/// Mirrors RushResearch for the single mastery timer. On success it completes the MasterySlot
	/// field rather than a slot passed in.
	/// </summary>
	private void RushMastery()
	{
		int remainingMasteryTime = Managers.Combo.GetMasteryTimeLeft();
		int remainingCost = Managers.Store.GetFinishNowCost(remainingMasteryTime);
		if (Managers.Player.HardCurrency >= remainingCost)
		{
			Managers.Combo.SpeedUpComboMastery((SpeedUpComboMasteryResponse response) => {
				if (response.Response.Result)
				{
					_masteryProgressPopup.setOnHide((Popup a) => {
						StartCoroutine(CompleteMasteryAfterRush(MasterySlot));
						_masteryProgressPopup.setOnHide(null);
					});
				}
				_masteryProgressPopup.Hide();
			});
		}
		else
		{
			string title = LocalizationUtil.getLocalizedString("Messages/Not Enough Gems", "Not Enough Gems");
			string message = LocalizationUtil.getLocalizedString("Messages/Not Enough Gems Research Message", "Get more gems to finish this research.");
			string getGemsLabel = LocalizationUtil.getLocalizedString("UI Text/Get Gems", string.Empty);
			CallToActionPopup popup = Managers.Popup.Load<CallToActionPopup>();
			popup.Init(title, message, getGemsLabel, null, "HardCurrencyIconLarge");
			popup.setOnAction((CallToActionPopup x) => {
				popup.setOnHide((Popup a) => {
					Managers.Popup.Shop(2, "shop", "home_screen").Show();
				});
			});
			popup.Show();
			
			_masteryProgressPopup.Hide();
			_masteryProgressPopup.ShowOrQueue();
		}
	}
	
	private IEnumerator CompleteMasteryAfterRush(MasterySlot slot)
	{
		touchEnabled = false;
		slot.Refresh();
		yield return new WaitForSeconds(1f);
		CompleteMastery(slot);
	}
	
	/// <summary>
	/// Input is blocked until the reply arrives; the door closes only if the refreshed slot reads
	/// in progress. COMBO_MASTERY_RESEARCH_STARTED is broadcast whatever the result.
	/// </summary>
	private void OnStartMastery(int CardID)
	{
		touchEnabled = false;	
		
		Managers.Combo.StartComboMastery(CardID, (MasterComboResponse response) => {
			
			touchEnabled = true;
			if (response.Response.Result)
			{
				MasterySlot.Refresh();
				if (MasterySlot.Status == MasterySlot.MasteryStatus.inProgress)
				{
					MasterySlot.CloseDoor();
				}
			}
			
			Messenger.Broadcast("COMBO_MASTERY_RESEARCH_STARTED");
		});
	}
	
	/// <summary>
	/// Unlike CompleteResearch, this path does not suppress or resume achievements. On success the
	/// stored combo is swapped for its max-stats version, looked up by CardID, before the popup
	/// shows.
	/// </summary>
	private void CompleteMastery(MasterySlot slot)
	{
		ServiceComboCardData combo = Managers.Combo.GetMasteredCombo();
		if (combo == null)
		{
			Debug.LogWarning("CompleteMastery called on empty");
			return;
		}

		touchEnabled = false;
		
		LoadingPopup loading = Managers.Popup.Loading(LocalizationUtil.getLocalizedString("UI Text/Processing", "Processing..."));

		Managers.Combo.UpdateComboMastery((UpdateComboMasteryResponse response) => {
			
			Managers.Audio.PlaySound("Research/cardbabies_finish_research");
			
			slot.OpenDoor(delegate(MasterySlot s) {
				// hide loading
				loading.Hide();
				
				touchEnabled = true;
				if (response.Response.Result)
				{
					combo = Managers.Combo.GetMaxStatsForCombo(combo.CardID);
					showMasteryCompletePopup(combo, MasterySlot);
				}
			});
		});
	}
	
	/// <summary>
	/// The mastery slot is refreshed when the popup shows, so it reads empty behind it.
	/// </summary>
	private void showMasteryCompletePopup(ServiceCardData cardData, MasterySlot slot)
	{
		MasteryCompletePopup popup = Managers.Popup.Load<MasteryCompletePopup>(MasteryCompletePopupPrefab).Init(cardData);
		popup.setOnShow((Popup a) => {
			MasterySlot.Refresh();
		});
		popup.Show();
	}
}
