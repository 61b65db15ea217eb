/*
 * Runs a hero squad screen: a horizontally scrolling row of hero slots, a training status area, an
 * event countdown, an ingredient count and a drop bonus label, plus popups for starting, rushing
 * and completing training. Awake loads reusable popups, reads the current event and registers
 * messenger listeners that OnDestroy removes; Start puts the background and bottom UI in their
 * hidden pose and builds the displays. When the screen is initialized, StartRoutine fetches squad
 * data if boost totals are empty, then broadcasts SCENE_READY, which plays the entry animation.
 * Successful training actions broadcast HERO_TRAINING_UPDATED, whose handler rebuilds the squad,
 * training, item and bonus displays. Touch is turned off while loading, animating or scrolling and
 * turned back on in the matching callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DorvaDex;
using UnityEngine;
using TMPro;
using LanviMex;
using LanviMex.Data;
using LanviMex.Utils;
using static DorvaDex.AbstractManagers;

public class HeroSquadSceneController : MonoBehaviour {
	/// <summary>
	/// Initialized with the current event's challenge data in Awake, and only when an event exists.
	/// </summary>
	public ChallengeEnergyBar EnergyBar;
	/// <summary>
	/// Starts at 0.8 scale in Start, tweens to full size on transition in and back to 0.8 on
	/// transition out.
	/// </summary>
	public Transform Background;
	/// <summary>
	/// Held at y = -2 from Start until the entry animation lifts it into place.
	/// </summary>
	public Transform BottomUIContainer;
	/// <summary>
	/// Every direct child is spun in Update by the scroller's horizontal movement; AssetPrefab
	/// components under it receive the event's second background asset.
	/// </summary>
	public Transform RotatingWheelsContainer;

	// Text
	public AssetPrefab ItemIconAsset;
	/// <summary>
	/// Shows how many of the _itemID ingredient the player holds.
	/// </summary>
	public TextMeshPro ItemQuantityText;
	/// <summary>
	/// Hidden unless the player's boost totals contain a "drop" boost.
	/// </summary>
	public TextMeshPro TotalDropBonusText;
	/// <summary>
	/// Countdown text, refreshed from Update about once per whole second.
	/// </summary>
	public TextMeshPro TimerText;

	// Heroes
	public GameObject HeroSquadSlotPrefab;
	/// <summary>
	/// Instantiated once; placed at the front of the row only while no training task exists.
	/// </summary>
	public GameObject EmptySlotPrefab;
	/// <summary>
	/// The local x of this transform is the scroll offset read by Update and scrollToFront; 0 is
	/// the front of the row.
	/// </summary>
	public tk2dUILayoutContainerSizer HeroesContainer;
	/// <summary>
	/// Its visible length, content length and position are recomputed on every showSquad.
	/// </summary>
	public tk2dUIScrollableArea HeroesScroller;

	// Effects
	public AssetPrefab BackgroundPropsAsset;
	public AssetPrefab FrameDecorationAsset;

	// Training
	public tk2dCameraAnchor BottomUICameraAnchor;

	/// <summary>
	/// Shown when there are no training tasks; TrainingProgressDisplay is shown otherwise.
	/// </summary>
	public GameObject StartTrainingMessage;

	public TrainingStatus TrainingProgressDisplay;
	public LeaderCardSmall LeaderInTraining;

	public TextMeshPro TrainingTimeRemainingText;

	public GameObject LeaderTrainingPopupPrefab;
	public GameObject LeaderTrainingProgressPopupPrefab;
	public GameObject LeaderTrainingCompletePopupPrefab;
	public GameObject EventInfoPopupPrefab;
	public GameObject HeroSquadInfoPopupPrefab;

	// Popups
	private LeaderTrainingPopup _leaderTrainingPopup;
	/// <summary>
	/// Each popup here is loaded once in Awake with DontDestroyOnHide set, so the same instance is
	/// reinitialized and shown again on every use.
	/// </summary>
	private LeaderTrainingProgressPopup _leaderTrainingProgressPopup;
	private LeaderTrainingCompletePopup _leaderTrainingCompletePopup;
	private EventInfoPopup _eventInfoPopup;
	private HeroSquadInfoPopup _squadBonusesPopup;

	/// <summary>
	/// One slot per attainable commander, reordered by showSquad; entry 0 is the target of
	/// ShowTrainingPopup() when no slot is given.
	/// </summary>
	private List<HeroSquadSlot> _heroes;
	private GameObject _emptySlot;

	/// <summary>
	/// StartRoutine shows achievements and milestone rewards only when this tutorial is complete;
	/// otherwise EndTutorial runs them later.
	/// </summary>
	public const int HERO_SQUAD_TUTORIAL_ID = 770;

	// time remaining in seconds for current event
	private float _eventTimeRemaining;
	/// <summary>
	/// Previous frame's container x, so Update can turn the per-frame scroll delta into wheel
	/// rotation.
	/// </summary>
	private float _lastHeroesContainerPosX;

	/// <summary>
	/// Ingredient of the level 1 training requirement, used for the item icon and quantity text.
	/// </summary>
	private int _itemID;

	/// <summary>
	/// Proxy for the screen manager's global touch flag; each path that clears it has to set it
	/// again or the screen stays unresponsive.
	/// </summary>
	private bool touchEnabled {
		get { return Managers.Screen.TouchEnabled; }
		set { Managers.Screen.TouchEnabled = value; }
	}

	/// <summary>
	/// Loads popups, snapshots the event timer and subscribes to screen, tutorial, back button and
	/// training messages.
	/// </summary>
	private void Awake() {
		// Popups
		_leaderTrainingPopup = Managers.Popup.Load<LeaderTrainingPopup>(LeaderTrainingPopupPrefab);
		_leaderTrainingPopup.DontDestroyOnHide = true;
		_leaderTrainingProgressPopup =
			Managers.Popup.Load<LeaderTrainingProgressPopup>(LeaderTrainingProgressPopupPrefab);
		_leaderTrainingProgressPopup.DontDestroyOnHide = true;
		_leaderTrainingCompletePopup =
			Managers.Popup.Load<LeaderTrainingCompletePopup>(LeaderTrainingCompletePopupPrefab);
		_leaderTrainingCompletePopup.DontDestroyOnHide = true;
		_eventInfoPopup = Managers.Popup.Load<EventInfoPopup>(EventInfoPopupPrefab);
		_eventInfoPopup.DontDestroyOnHide = true;
		_squadBonusesPopup = Managers.Popup.Load<HeroSquadInfoPopup>(HeroSquadInfoPopupPrefab).Init();
		_squadBonusesPopup.DontDestroyOnHide = true;

		_heroes = new List<HeroSquadSlot>();

		var currEvent = Managers.Events.CurrentHeroSquadEvent;
		// Computed once; e.g. EndTime 1000 and game time 400 give 600 seconds, which Update then
		// counts down locally. With no event it stays 0 and Update never ticks it.
		_eventTimeRemaining = currEvent != null ? currEvent.EndTime - GameTime.seconds : 0f;
		_lastHeroesContainerPosX = 0;
		// The result is dereferenced, so a level 1 training requirement must exist when this scene
		// wakes.
		_itemID = Managers.HeroTraining.GetTrainingReqForLevel(1).IngredientID;

		if (currEvent != null) {
			EnergyBar.initialize(currEvent.ChallengeData);
		}

		// Setup events
		Messenger.AddListener("SCENE_READY", ScreenTransitionIn);
		// Each listener is removed in OnDestroy with the same delegate. SCENE_READY is broadcast
		// by StartRoutine itself, so the entry animation starts only after loading.
		Messenger.AddListener("SCREEN_TRANSITION_OUT", ScreenTransitionOut);
		Messenger.AddListener("SCREEN_INITIALIZED", OnScreenInitialized);
		Messenger.AddListener("SCREEN_LOADED", OnScreenLoaded);
		Messenger.AddListener("TUTORIAL_DEACTIVATED", EndTutorial);
		Messenger.AddListener("BACK_BUTTON_PRESSED", GoBack);
		Messenger.AddListener("HERO_TRAINING_UPDATED", OnHeroTrainingUpdated);
	}

	/// <summary>
	/// Sets the hidden pose that TransitionInAnimation tweens from, then builds every display
	/// before the first frame.
	/// </summary>
	private void Start() {
		// Scale animation for background 
		Background.localScale = Vector3.one * 0.8f;

		// Offscreen animation for bottomUI
		BottomUIContainer.localPosition = new Vector3(0, -2f, 0);

		// Initialize action bar content
		initializeBackground();
		// Fills _heroes and creates the empty slot; ShowTrainingPopup and the later update
		// handlers rely on both.
		initializeSquadDisplay();
		updateTrainingDisplay();
		showEventTimeRemaining();
		initializeItemDisplay();
	}

	/// <summary>
	/// Spins the frame wheels with the scroll and ticks the local event countdown.
	/// </summary>
	private void Update() {
		float containerPosX = HeroesContainer.transform.localPosition.x;
		float deltaX = _lastHeroesContainerPosX - containerPosX;
		_lastHeroesContainerPosX = containerPosX;

		// 2 units = 360 degree rotation
		float angle = (deltaX * 360) / 2f;
		// Example: the container moves from x 0 to -0.5, so deltaX is 0.5 and each wheel turns 0.5
		// * 360 / 2 = 90 degrees.
		foreach (Transform wheel in RotatingWheelsContainer.transform) {
			wheel.localEulerAngles += new Vector3(0, 0, angle);
		}

		// update event time remaining
		if (_eventTimeRemaining > 0) {
			// Counts down only while positive, so the timer stops once it reaches or passes 0.
			_eventTimeRemaining -= Time.deltaTime;

			// Looks one more frame ahead: the text refreshes when the next equal-sized step would
			// cross a whole second, e.g. 10.01 with delta 0.016 gives floor 9 < 10.
			if (Mathf.Floor(_eventTimeRemaining - Time.deltaTime) < Mathf.Floor(_eventTimeRemaining)) {
				showEventTimeRemaining();
			}
		}
	}

	/// <summary>
	/// Unsubscribes every listener added in Awake so a destroyed controller gets no further
	/// messages.
	/// </summary>
	private void OnDestroy() {
		// Remove events
		Messenger.RemoveListener("SCENE_READY", ScreenTransitionIn);
		Messenger.RemoveListener("SCREEN_TRANSITION_OUT", ScreenTransitionOut);
		Messenger.RemoveListener("SCREEN_INITIALIZED", OnScreenInitialized);
		Messenger.RemoveListener("SCREEN_LOADED", OnScreenLoaded);
		Messenger.RemoveListener("TUTORIAL_DEACTIVATED", EndTutorial);
		Messenger.RemoveListener("BACK_BUTTON_PRESSED", GoBack);
		Messenger.RemoveListener("HERO_TRAINING_UPDATED", OnHeroTrainingUpdated);
	}

	/// <summary>
	/// Starts the loading and reward sequence once the screen manager reports initialization.
	/// </summary>
	private void OnScreenInitialized() {
		StartCoroutine(StartRoutine());
	}

	private void OnScreenLoaded() {
		// Stops achievements popping up on their own; StartRoutine shows them explicitly after
		// loading when the tutorial is done.
		Managers.Achievement.AutoShowCompleted = false;
	}

	/// <summary>
	/// Runs the reward part of the start sequence that StartRoutine skipped while the tutorial was
	/// incomplete.
	/// </summary>
	private void EndTutorial() {
		StartCoroutine(ContinueStartRoutineAfterTutorial());
	}

	/// <summary>
	/// Waits for squad data if needed, then shows rewards and optional event info, and finally
	/// triggers the entry animation.
	/// </summary>
	private IEnumerator StartRoutine() {
		touchEnabled = false;

		bool wait = false;
		// Null or empty boost totals are taken to mean the squad has not been fetched; the
		// callback clears wait whatever the response result.
		if (Managers.HeroTraining.PlayerBoostTotals == null || Managers.HeroTraining.PlayerBoostTotals.Count == 0) {
			wait = true;

			var loading = Managers.Popup.Loading(LocalizationUtil.LocalizeUI("Loading...", "Loading..."));
			Managers.HeroTraining.GetHeroSquad(Managers.Player.UserID, (response) => {
					loading.Hide();
					wait = false;
				}
			);
		}

		// Polls once per frame until the GetHeroSquad callback runs.
		while (wait) {
			yield return null;
		}

		// Runs after the wait so the label reflects freshly fetched boost totals.
		showTotalDropBonus();

		// During the tutorial this block is skipped; EndTutorial replays it once
		// TUTORIAL_DEACTIVATED arrives.
		if (Managers.Tutorial.IsTutorialComplete(HERO_SQUAD_TUTORIAL_ID)) {
			// We don't want achievements to show up during the tutorial
			yield return StartCoroutine(Managers.Achievement.ShowCompletedAchievements());

			// Runs after the achievements coroutine completes, so the two reward displays never
			// overlap.
			yield return StartCoroutine(Managers.Events.ShowCompleteMilestoneRewards(0));

			// show last event popup if requested
			if (Managers.Screen.ScreenParams.ContainsKey("SHOW_CHALLENGES")) {
				// Shown only when the screen was opened with a SHOW_CHALLENGES parameter.
				ShowEventInfoPopup();
			}
		}

		touchEnabled = true;
		// Received by this controller's own listener, which disables touch again until
		// TransitionInAnimation finishes.
		Messenger.Broadcast("SCENE_READY");
	}

	/// <summary>
	/// Same reward steps as StartRoutine, but without loading or broadcasting SCENE_READY.
	/// </summary>
	private IEnumerator ContinueStartRoutineAfterTutorial() {
		touchEnabled = false;
		// We don't want achievements to show up during the tutorial
		yield return StartCoroutine(Managers.Achievement.ShowCompletedAchievements());

		yield return StartCoroutine(Managers.Events.ShowCompleteMilestoneRewards(0));

		// show last event popup if requested
		if (Managers.Screen.ScreenParams.ContainsKey("SHOW_CHALLENGES")) {
			ShowEventInfoPopup();
		}

		touchEnabled = true;
	}

	#region Screen Animations

	/// <summary>
	/// Touch stays off until the 1 second entry sequence ends.
	/// </summary>
	private void ScreenTransitionIn() {
		touchEnabled = false;
		StartCoroutine(TransitionInAnimation());
	}

	/// <summary>
	/// Touch is not restored here; the screen is being left.
	/// </summary>
	private void ScreenTransitionOut() {
		touchEnabled = false;
		StartCoroutine(TransitionOutAnimation());
	}

	/// <summary>
	/// Timing: background grows over 0.6 s; at 0.4 s the bottom UI overshoots up to y 0.3 over 0.4
	/// s, then settles to 0 over 0.2 s, for 1.0 s in total.
	/// </summary>
	private IEnumerator TransitionInAnimation() {
		// Scale animation for background
		Go.addTween(new GoTween(Background, 0.6f, new GoTweenConfig()
				.scale(Vector3.one, false)
				.setEaseType(GoEaseType.QuadInOut)
			));

		yield return new WaitForSeconds(.4f);

		// Ease up the bottomUI
		Go.addTween(new GoTween(BottomUIContainer, 0.4f, new GoTweenConfig()
				.localPosition(new Vector3(0, .3f, 0), false)
				.setEaseType(GoEaseType.QuadIn)
			));

		yield return new WaitForSeconds(.4f);

		// Ease down the bottomUI
		Go.addTween(new GoTween(BottomUIContainer, 0.2f, new GoTweenConfig()
				.localPosition(new Vector3(0, 0, 0), false)
				.setEaseType(GoEaseType.QuadOut)
			));

		yield return new WaitForSeconds(.2f);

		touchEnabled = true;
	}

	/// <summary>
	/// Reverses the entry pose: background back to 0.8 scale and bottom UI to y = -2, both started
	/// together, with the wait covering the longer 0.6 s tween.
	/// </summary>
	private IEnumerator TransitionOutAnimation() {
		// Scale animation for background
		Go.addTween(new GoTween(Background, 0.6f, new GoTweenConfig()
				.scale(Vector3.one * 0.8f, false)
				.setEaseType(GoEaseType.QuadInOut)
			));

		// Ease off-screen the bottomUI
		Go.addTween(new GoTween(BottomUIContainer, 0.4f, new GoTweenConfig()
				.localPosition(new Vector3(0, -2f, 0), false)
				.setEaseType(GoEaseType.QuadIn)
			));

		yield return new WaitForSeconds(.6f);
	}

	#endregion

	#region Navigation

	/// <summary>
	/// Also called from BACK_BUTTON_PRESSED through the listener registered in Awake.
	/// </summary>
	public void GoBack() {
		Managers.Screen.NavigateTo(TScreen.Home);
	}

	#endregion

	/// <summary>
	/// Reinitialized on every call because the popup instance is reused and the current event may
	/// differ.
	/// </summary>
	public void ShowEventInfoPopup() {
		_eventInfoPopup.Init(Managers.Events.CurrentHeroSquadEvent);
		_eventInfoPopup.Show();
	}

	/// <summary>
	/// Shown as it is; OnHeroTrainingUpdated clears its Initialized flag after training data
	/// changes.
	/// </summary>
	public void ShowSquadBonusesPopup() {
		_squadBonusesPopup.Show();
	}

	#region LeaderTraining

	/// <summary>
	/// With no slot, the first hero in _heroes is used, which showSquad sorts to the highest
	/// training level; an empty list would throw.
	/// </summary>
	public void ShowTrainingPopup() {
		ShowTrainingPopup(null);
	}

	/// <summary>
	/// Either reports how to unlock a locked commander or opens the training popup with callbacks
	/// bound to this slot.
	/// </summary>
	public void ShowTrainingPopup(HeroSquadSlot slot) {
		ServiceDeckCommanderData commanderData = slot != null ? slot.model : _heroes[0].model;

		// Reward unlocks name the card; other unlocks name the required PVP level.
		if (!commanderData.IsUnlocked) {
			string message = string.Empty;
			var unlockData = Managers.Card.GetCommanderUnlockData(commanderData.CardID);
			if (unlockData.IsReward) {
				message = LocalizationUtil.getLocalizedString("Messages/Arena Unlock Premium Leader Message", string.Empty);
				message = message.Replace("{x}", commanderData.BaseCard.Name);
			} else {
				message = LocalizationUtil.getLocalizedString("Messages/Arena Unlock Leader Message", string.Empty);
				message = message.Replace("{x}", unlockData.PVPLevelReq.ToString());
			}

			Managers.Popup.Message(message, null, null, 4f, 0f, 600, 208);
		} else {
			// slot ? slot : null uses Unity's object test, so a destroyed slot is passed as null.
			_leaderTrainingPopup.Init(commanderData, slot ? slot : null);

			// The slot's level and bonus labels are hidden while the popup is open and restored on
			// hide only if no other popup is open or queued.
			_leaderTrainingPopup.setOnShow(delegate(Popup a) {
				if (slot != null) {
					slot.TrainingLevel.gameObject.SetActive(false);
					slot.SquadBonus.gameObject.SetActive(false);
				}
			});

			_leaderTrainingPopup.setOnHide(delegate(Popup a) {
				if (slot != null && !Managers.Popup.popupIsOpen && Managers.Popup.queueIsEmpty) {
					slot.TrainingLevel.gameObject.SetActive(true);
					slot.SquadBonus.gameObject.SetActive(true);
				}
			});

			// Gems are checked first; then the hero's Level must reach TrainingLevel + 1, e.g.
			// Level 4 at TrainingLevel 4 needs 5 and gets the message instead.
			_leaderTrainingPopup.setOnInstantTrain(delegate(int heroId) {
				if (Managers.Player.HardCurrency >= _leaderTrainingPopup.InstantTrainCost) {
					HeroSquadSlot trainingSlot = _heroes.Find(x => x.model.CardID == heroId);
					if (trainingSlot != null) {
						if (trainingSlot.model.Level < (trainingSlot.model.TrainingLevel + 1)) {
							var message = LocalizationUtil.LocalizeMessage("Upgrade this hero to level {x} to train.", "Need Higher Level Training Message");
							message = message.Replace("{x}", (trainingSlot.model.TrainingLevel + 1).ToString());
							Managers.Popup.Message(message, null, null, 4f, 0f, 600, 208);
							return;
						}

						// The requirement comes from the commander given to the popup, while
						// trainingSlot is the slot matched by heroId.
						var trainingReq = Managers.HeroTraining.GetTrainingReqForLevel(commanderData.TrainingLevel + 1);
						// Despite its name this holds the quantity held; when it is below the
						// required quantity, a note naming the ingredient is added to the confirm
						// text.
						var itemID = Managers.Items.GetNumItem(trainingReq.IngredientID);
						int itemsReq = trainingReq.IngredientQuantity;

						string popupTitle = LocalizationUtil.LocalizeUI("Instant Train!");

						var confirm = Managers.Popup.Load<ConfirmPopup>();
						string popupMessage = LocalizationUtil.LocalizeMessage("Instantly complete training for {x} gems?", "Instant Training Confirm Message");
						popupMessage = popupMessage.Replace("{x}", _leaderTrainingPopup.InstantTrainCost.ToString());
						if (itemID < itemsReq) {
							var explianMessage = LocalizationUtil.LocalizeMessage("This includes the cost of the additional {x} you need.", "Instant Training Cost Explanation Message");
							explianMessage = explianMessage.Replace("{x}", Managers.Items.GetItem(trainingReq.IngredientID).NamePlural);
							popupMessage += "\n" + explianMessage;
						}
						// On confirm the popup is closed, the labels restored and touch disabled
						// until the server replies.
						confirm.Init(popupTitle, popupMessage, delegate(bool confirmed) {
							if (confirmed) {
								_leaderTrainingPopup.Hide();

								trainingSlot.TrainingLevel.gameObject.SetActive(true);
								trainingSlot.SquadBonus.gameObject.SetActive(true);

								touchEnabled = false;
								var loading = Managers.Popup.Loading(LocalizationUtil.LocalizeUI("Loading...", "Loading..."));
								Managers.HeroTraining.InstantHeroTraining(heroId,
									delegate(GameServiceResponse response) {
										if (response.Response.Result) {
											// Completion popup and update broadcast are deferred
											// until the loading popup has finished hiding.
											loading.setOnHide(delegate(Popup a) {
												ShowInstantTrainingCompletePopup(heroId);
												Messenger.Broadcast("HERO_TRAINING_UPDATED");
											});
										}

										loading.Hide();
										// Restored whether or not the server call succeeded.
										touchEnabled = true;
									}
								);
							}
						});

						confirm.Show();
					}
				} else {
					// The call to action opens the shop only after that popup hides; the training
					// popup is hidden then queued so it returns afterwards.
					var notEnoughGemsTitle = LocalizationUtil.getLocalizedString("Messages/Not Enough Gems", "Not Enough Gems");
					var notEnoughGemsMessage = LocalizationUtil.getLocalizedString("Messages/Not Enough Gems Instant Training Message", "Get more gems to instantly complete training.");
					var actionLabel = LocalizationUtil.getLocalizedString("UI Text/Get Gems", string.Empty);
					var popup = Managers.Popup.Load<CallToActionPopup>();
					popup.Init(notEnoughGemsTitle, notEnoughGemsMessage, actionLabel,
						null, "HardCurrencyIconLarge", false, false, string.Empty);
					popup.setOnAction(delegate(CallToActionPopup x) {
						popup.setOnHide(delegate(Popup a) {
							Managers.Popup.Shop(2, "shop", "home_screen").Show();
						});
					});

					popup.Show();
					_leaderTrainingPopup.Hide();
					_leaderTrainingPopup.ShowOrQueue();
				}
			});

			// Restores the slot labels before switching to the completion flow, which collects the
			// finished task.
			_leaderTrainingPopup.setOnCompleteTraining(delegate() {
				if (slot != null) {
					slot.TrainingLevel.gameObject.SetActive(true);
					slot.SquadBonus.gameObject.SetActive(true);
				}
				_leaderTrainingPopup.Hide();
				ShowTrainingCompletePopup();
			});

			// Swaps the training popup for the event info popup, where more ingredients come from.
			_leaderTrainingPopup.setOnGetMore(delegate() {
				if (slot != null) {
					slot.TrainingLevel.gameObject.SetActive(true);
					slot.SquadBonus.gameObject.SetActive(true);
				}
				_leaderTrainingPopup.Hide();
				ShowEventInfoPopup();
			});

			_leaderTrainingPopup.Show();
		}
	}

	/// <summary>
	/// Only the first training task is considered; a finished task goes straight to collection
	/// instead.
	/// </summary>
	public void ShowTrainingProgressPopup() {
		var trainingTasks = Managers.HeroTraining.GetCurrentTrainingTasks();

		if (trainingTasks.Count == 0) {
			return;
		}

		// Only display active training
		var commader = Managers.Deck.GetCommander(trainingTasks[0].TaskID1);
		// A positive remaining time means training is still running; otherwise the completion flow
		// runs instead.
		if (trainingTasks[0].EndTime - GameTime.seconds > 0) {
			HeroSquadSlot trainingSlot = _heroes.Find(x => x.model.CardID == trainingTasks[0].TaskID1);
			// Same destroyed-object test as in ShowTrainingPopup; a missing slot is passed as
			// null.
			_leaderTrainingProgressPopup.Init(commader, trainingTasks[0], trainingSlot != null ? trainingSlot : null);

			_leaderTrainingProgressPopup.setOnShow(delegate(Popup a) {
				if (trainingSlot != null) {
					trainingSlot.TrainingLevel.gameObject.SetActive(false);
					trainingSlot.SquadBonus.gameObject.SetActive(false);
				}
			});

			_leaderTrainingProgressPopup.setOnHide(delegate(Popup a) {
				if (trainingSlot != null) {
					trainingSlot.TrainingLevel.gameObject.SetActive(true);
					trainingSlot.SquadBonus.gameObject.SetActive(true);
				}
			});

			// Uses the popup's FinishNowCost; on success the completion popup and the update
			// broadcast wait until loading has hidden.
			_leaderTrainingProgressPopup.setOnFinishNow(delegate(int taskIndex) {
				if (Managers.Player.HardCurrency >= _leaderTrainingProgressPopup.FinishNowCost) {
					if (trainingSlot != null) {
						_leaderTrainingProgressPopup.SetSourceHero(trainingSlot);
					}

					_leaderTrainingProgressPopup.Hide();

					touchEnabled = false;
					var loading = Managers.Popup.Loading(LocalizationUtil.LocalizeUI("Loading...", "Loading..."));
					Managers.HeroTraining.RushHeroTraining(taskIndex,
						delegate(GameServiceResponse response) {
							if (response.Response.Result) {
								loading.setOnHide(delegate(Popup a) {
									ShowTrainingCompletePopup();
									Messenger.Broadcast("HERO_TRAINING_UPDATED");
								});
							}

							loading.Hide();

							// Labels are restored whatever the result, since the progress popup
							// was hidden before the call.
							if (trainingSlot != null) {
								trainingSlot.TrainingLevel.gameObject.SetActive(true);
								trainingSlot.SquadBonus.gameObject.SetActive(true);
							}

							touchEnabled = true;
						}
					);
				} else {
					var notEnoughGemsTitle = LocalizationUtil.getLocalizedString("Messages/Not Enough Gems", "Not Enough Gems");
					var notEnoughGemsMessage = LocalizationUtil.getLocalizedString("Messages/Not Enough Gems Training Message", "Get more gems to finish this training.");
					var actionLabel = LocalizationUtil.getLocalizedString("UI Text/Get Gems", string.Empty);
					var popup = Managers.Popup.Load<CallToActionPopup>();
					popup.Init(notEnoughGemsTitle, notEnoughGemsMessage, actionLabel,
						null, "HardCurrencyIconLarge", false, false, string.Empty);
					popup.setOnAction(delegate(CallToActionPopup x) {
						popup.setOnHide(delegate(Popup a) {
							Managers.Popup.Shop(2, "shop", "home_screen").Show();
						});
					});

					// Same out-of-gems handling as instant training: show the call to action, then
					// re-queue the progress popup behind it.
					popup.Show();
					_leaderTrainingProgressPopup.Hide();
					_leaderTrainingProgressPopup.ShowOrQueue();
				}
			});

			// The training hero sits at the front of the row, so the popup opens only after
			// scrolling there.
			scrollToFront(delegate { _leaderTrainingProgressPopup.Show(); });
		} else {
			ShowTrainingCompletePopup();
		}
	}

	/// <summary>
	/// Collects the first training task on the server, refetches the squad and then shows the
	/// result; on any failure only loading and touch are reset.
	/// </summary>
	public void ShowTrainingCompletePopup() {
		var trainingTasks = Managers.HeroTraining.GetCurrentTrainingTasks();
		if (trainingTasks.Count == 0) {
			return;
		}

		touchEnabled = false;
		var loading = Managers.Popup.Loading(LocalizationUtil.LocalizeUI("Loading...", "Loading..."));

		// The popup is initialized from commander data held before the completion call.
		var commander = Managers.HeroTraining.GetCommander(trainingTasks[0].TaskID1);
		_leaderTrainingCompletePopup.Init(commander);

		Managers.HeroTraining.CompleteHeroTraining(trainingTasks[0].Index,
			delegate(GameServiceResponse response) {
				if (response.Response.Result) {
					// A second request refreshes squad data so the broadcast redraws with the new
					// level.
					Managers.HeroTraining.GetHeroSquad(delegate(HeroSquadResponse response2) {
							loading.Hide();
							touchEnabled = true;

							if (response2.Response.Result) {
								_leaderTrainingCompletePopup.Show();

								// update display with new level
								Messenger.Broadcast("HERO_TRAINING_UPDATED");
							}
						}
					);
				} else {
					loading.Hide();
					touchEnabled = true;
				}
			}
		);
	}

	/// <summary>
	/// Shows the completion popup after instant training, refetching the squad first.
	/// </summary>
	public void ShowInstantTrainingCompletePopup(int heroId) {
		touchEnabled = false;
		var loading = Managers.Popup.Loading(LocalizationUtil.LocalizeUI("Loading...", "Loading..."));

		var commander = Managers.HeroTraining.GetCommander(heroId);
		// The commander object returned here has its TrainingLevel lowered by one before it is
		// given to the popup.
		commander.TrainingLevel--;
		_leaderTrainingCompletePopup.Init(commander);

		Managers.HeroTraining.GetHeroSquad(delegate(HeroSquadResponse response2) {
				loading.Hide();
				touchEnabled = true;

				if (response2.Response.Result) {
					_leaderTrainingCompletePopup.Show();

					// update display with new level
					Messenger.Broadcast("HERO_TRAINING_UPDATED");
				}
			}
		);
	}

	#endregion

	#region Squad

	/// <summary>
	/// Rounds to whole seconds, e.g. 59.6 shows as 60.
	/// </summary>
	private void showEventTimeRemaining() {
		ScreenUtil.ShowCountdown(TimerText,
			Mathf.RoundToInt(_eventTimeRemaining),
			LocalizationUtil.LocalizeUI("Event expired"),
			LocalizationUtil.LocalizeUI("Event ends in:") + " ");
	}

	/// <summary>
	/// Hidden first, so it stays hidden when there are no totals or no drop boost.
	/// </summary>
	private void showTotalDropBonus() {
		TotalDropBonusText.gameObject.SetActive(false);

		if (Managers.HeroTraining.PlayerBoostTotals == null || Managers.HeroTraining.PlayerBoostTotals.Count == 0) return;

		foreach (ServiceHeroTrainingBoostLevelData boost in Managers.HeroTraining.PlayerBoostTotals) {
			if (boost.BoostType == "drop") {
				// Example: a multiplier of 0.254 rounds to 25, giving 1.25 and the text x1.25;
				// only the first drop boost is used.
				float multiplier = 1f + Mathf.RoundToInt(boost.Multiplier * 100f) * 0.01f;
				string multiplierString = "x" + multiplier;
				TotalDropBonusText.text = LocalizationUtil.LocalizeUI("Drop Bonus") + " " + multiplierString;
				TotalDropBonusText.gameObject.SetActive(true);
				break;
			}
		}
	}

	/// <summary>
	/// Each of the three event assets is optional and loaded only when set; with no event nothing
	/// loads.
	/// </summary>
	private void initializeBackground() {
		// Load Images & Prefabs
		var heroEvent = Managers.Events.CurrentHeroSquadEvent;
		if (heroEvent == null) return;

		// animated background props
		if (heroEvent.BackgroundAsset1 != null) {
			BackgroundPropsAsset.LoadAsset(heroEvent.BackgroundAsset1, "Prefabs/", "Prefabs/LoadWheel");
		}

		// gears on the frame
		if (heroEvent.BackgroundAsset2 != null) {
			foreach (var wheel in RotatingWheelsContainer.GetComponentsInChildren<AssetPrefab>()) {
				wheel.LoadAsset(heroEvent.BackgroundAsset2, "Prefabs/", "Prefabs/LoadWheel");
			}
		}

		// frame decoration
		if (heroEvent.BackgroundAsset3 != null) {
			FrameDecorationAsset.LoadAsset(heroEvent.BackgroundAsset3, "Prefabs/", "Prefabs/LoadWheel");
		}
	}

	private void initializeItemDisplay() {
		var itemData = Managers.Items.GetItem(_itemID);

		if (itemData == null) return;

		// The small prefab is preferred and scaled to 0.9; the full prefab falls back at 0.3,
		// applied in the load callback.
		var assetPrefab = itemData.AssetPrefabSmall != null ? itemData.AssetPrefabSmall : itemData.AssetPrefab;
		float itemScale = itemData.AssetPrefabSmall != null ? 0.9f : 0.3f;

		ItemIconAsset.SetCallback(delegate(GameObject a) {
			ItemIconAsset.transform.localScale = Vector3.one * itemScale;
		});
		ItemIconAsset.LoadAsset(assetPrefab, "Prefabs/", "Prefabs/LoadWheel");

		showItemQuantity();
	}

	/// <summary>
	/// Called again from OnHeroTrainingUpdated so the count follows training costs and rewards.
	/// </summary>
	private void showItemQuantity() {
		var itemQuantity = Managers.Items.GetNumItem(_itemID);

		ItemQuantityText.text = itemQuantity.ToString();
	}

	// Initial setup of hero squad slots, should call only once
	private void initializeSquadDisplay() {
		foreach (HeroSquadSlot hero in _heroes) {
			HeroesContainer.RemoveLayout(hero.GetComponent<tk2dUILayout>());
			Destroy(hero.gameObject);
		}
		_heroes.Clear();

		var commanders = Managers.Card.GetAttainableCommanderCards();
		foreach (var commander in commanders) {
			var hero = Managers.HeroTraining.GetCommander(commander.ID);
			if (hero == null) {
				hero = new ServiceDeckCommanderData();
				hero.CardID = commander.ID;
				hero.IsUnlocked = false;
			}
			var slot = Instantiate(HeroSquadSlotPrefab).GetComponent<HeroSquadSlot>();
			slot.Init(hero, 0);
			// slot is declared inside the loop body, so each click handler keeps its own slot.
			slot.SetOnClick(() => ShowTrainingPopup(slot));
			_heroes.Add(slot);
		}
		// Created here only; updateSquadDisplay reuses and toggles this one object.
		_emptySlot = Instantiate(EmptySlotPrefab);

		showSquad();
	}

	// updates current squad display. duplicate code from initialize but need to update
	private void updateSquadDisplay() {
		foreach (HeroSquadSlot hero in _heroes) {
			var data = Managers.HeroTraining.GetCommander(hero.model.CardID);
			if (data == null) {
				data = new ServiceDeckCommanderData();
				data.CardID = hero.model.CardID;
				data.IsUnlocked = false; // keep them hidden if they can't upgrade
			}

			hero.Init(data, 0);
			HeroesContainer.RemoveLayout(hero.GetComponent<tk2dUILayout>());
		}
		HeroesContainer.RemoveLayout(_emptySlot.GetComponent<tk2dUILayout>());
		_emptySlot.SetActive(false);

		showSquad();

		scrollToFront();
	}

	/// <summary>
	/// Show the squad, can be called safely various times.
	/// </summary>
	private void showSquad() {
		// LINQ sorts are stable, so the last OrderByDescending wins: training level descending,
		// then unlocked first, then unlock order ascending.
		_heroes = _heroes.OrderBy(x => Managers.Card.GetCommanderUnlockData(x.model.CardID).Order)
						 .OrderByDescending(x => x.model.IsUnlocked)
						 .OrderByDescending(x => x.model.TrainingLevel)
						 .ToList();

		var orderList = Managers.HeroTraining.GetCurrentTrainingTasks();
		// 0 stands for no active training, so a commander with card ID 0 would be treated as in
		// training.
		int activeTraining = orderList.Count == 0 ? 0 : orderList[0].TaskID1;
		// Clamped to 0; exactly 0 with an active task marks training as complete.
		float timeRemaining = Mathf.Max((orderList.Count == 0 ? 0 : orderList[0].EndTime) - GameTime.seconds, 0f);

		for (int i = 0; i < _heroes.Count; i++) {
			ServiceHeroTrainingCostData costData = Managers.HeroTraining.GetTrainingReqForLevel(_heroes[i].model.TrainingLevel + 1);

			// Upgrade badges show only with no training running and a requirement for the next
			// level, when items, hero level, the level cap and unlock status all allow it.
			if (activeTraining == 0 && costData != null) {
				int numItem = Managers.Items.GetNumItem(costData.IngredientID);
				int numItemReq = costData.IngredientQuantity;
				int levelReq = _heroes[i].model.TrainingLevel + 1; // Currently checks upgrade to current level + 1, even if you're at the cap.

				bool itemsReq = numItem >= numItemReq;
				bool levelsReq = _heroes[i].model.Level >= levelReq;
				bool notMaxedOut = _heroes[i].model.TrainingLevel < _heroes[i].model.BaseCard.MaxLevel;
				bool unlocked = _heroes[i].model.IsUnlocked;

				_heroes[i].ShowUpgradeAvailableNotification(itemsReq && levelsReq && notMaxedOut && unlocked);
			} else {
				_heroes[i].ShowUpgradeAvailableNotification(false);
			}

			if (_heroes[i].model.CardID == activeTraining) {
				// The training hero goes to index 0; the empty slot is inserted at 0 only when no
				// training exists, so the two never compete.
				HeroesContainer.AddLayoutAtIndex(_heroes[i].GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem(), 0);
				_heroes[i].InTraining = true;
				_heroes[i].ShowTrainingCompleteNotification(timeRemaining == 0);
				_heroes[i].ShowTrainingInProgress(timeRemaining > 0);
			} else {
				HeroesContainer.AddLayout(_heroes[i].GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
				_heroes[i].InTraining = false;
				_heroes[i].ShowTrainingCompleteNotification(false);
				_heroes[i].ShowTrainingInProgress(false);
			}
		}

		// show the empty slot if no one is active
		if (activeTraining == 0) {
			_emptySlot.SetActive(true);
			HeroesContainer.AddLayoutAtIndex(_emptySlot.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem(), 0);
		}

		// set up the scroller to have infinite horizontal scrolling
		float visibleScreenWidth = Camera.main.ScreenToWorldPoint(new Vector3(Camera.main.pixelWidth, 0, 0)).x - Camera.main.ScreenToWorldPoint(new Vector3(0, 0, 0)).x;

		// Visible width is the world-space distance between the camera's left and right pixel
		// edges.
		HeroesScroller.VisibleAreaLength = visibleScreenWidth; // set to device width , or slightly less
		HeroesScroller.ContentLength = HeroesScroller.MeasureContentLength() + HeroesContainer.margin.x * 0.5f; // we want to add margins - looks slightly nicer

		// if the squad doesnt fill up the screen then just center the layout
		if (HeroesScroller.ContentLength < visibleScreenWidth) {
			// Short rows are centered by shifting left half their length; wider rows start half a
			// screen left.
			HeroesScroller.transform.localPosition = new Vector3(-HeroesScroller.ContentLength / 2, 0, 0);
		} else {
			HeroesScroller.transform.localPosition = new Vector3(-visibleScreenWidth / 2, 0, 0);
		}
	}

	#endregion

	#region Training

	/// <summary>
	/// Switches between the start message and the progress display based on whether a training task
	/// exists.
	/// </summary>
	private void updateTrainingDisplay() {
		var trainingTasks = Managers.HeroTraining.GetCurrentTrainingTasks();

		// determine popup display based on active training queue
		if (trainingTasks.Count == 0) {
			StartTrainingMessage.SetActive(true);
			TrainingProgressDisplay.gameObject.SetActive(false);
		} else {
			StartTrainingMessage.SetActive(false);
			TrainingProgressDisplay.gameObject.SetActive(true);

			var commader = Managers.HeroTraining.GetCommander(trainingTasks[0].TaskID1);
			var trainingReq = Managers.HeroTraining.GetTrainingReqForLevel(commader.TrainingLevel + 1);
			// 0 when no requirement exists for the commander's next level.
			int timeRequired = (trainingReq != null) ? trainingReq.TimeRequired : 0;

			// show the updated progress card and progress display
			TrainingProgressDisplay.Init(trainingTasks[0], timeRequired);
		}
	}

	/// <summary>
	/// Redraws everything that depends on training data after any training change.
	/// </summary>
	private void OnHeroTrainingUpdated() {
		updateSquadDisplay();
		updateTrainingDisplay();
		showItemQuantity();
		showTotalDropBonus();
		// Marks the bonuses popup as out of date after the totals change.
		_squadBonusesPopup.Initialized = false;
	}

	/// <summary>
	/// Tweens the row back to x 0 and runs the callback at the end, or at once if already within
	/// 0.5 units.
	/// </summary>
	private void scrollToFront(Action callback = null) {
		// only call tween scroll if we're not already at the front
		if (Mathf.Abs(HeroesContainer.transform.localPosition.x) < 0.5f) {
			if (callback != null) { callback(); }
			return;
		}

		touchEnabled = false;
		// The scroller is disabled while tweens on the container are killed, then enabled again
		// before the new tween starts.
		HeroesScroller.enabled = false; // prevent movement from outside influences
		Go.killAllTweensWithTarget(HeroesContainer.transform); // stop current tween if present

		HeroesScroller.enabled = true;
		Vector3 destination = new Vector3(0, HeroesContainer.transform.localPosition.y, HeroesContainer.transform.localPosition.z);

		// at 40 units per second
		float time = Mathf.Abs(HeroesContainer.transform.localPosition.x) / 40f;
		GoTween tween = new GoTween(HeroesContainer.transform, time, new GoTweenConfig()
				.localPosition(destination, false)
				.setEaseType(GoEaseType.QuadInOut)
			);

		// Touch comes back only when the tween completes, just before the callback.
		tween.setOnCompleteHandler(delegate {
			touchEnabled = true;
			if (callback != null) { callback(); }
		});
		Go.addTween(tween);
	}

	#endregion
}
