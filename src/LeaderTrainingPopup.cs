/*
 * Drives a popup that shows one hero's training state: the bonus at a browsable rank and the next
 * one, what the next training level needs (ingredient count, hero level, time, instant cost), and
 * whether training is running or maxed. Init stores the commander data and calls UpdateLeader,
 * which re-reads the commander, boost levels and next-level requirements from the training
 * manager, then RefreshLeaderStats sets the panels and UpdateBonusDisplay fills the bonus cards
 * from _currentRank. StartTraining checks in turn for an active task, enough ingredients and the
 * hero level before asking the server. ShowTrainingProgressPopup opens a reusable sub-popup for
 * paying to finish early. The pop-in and pop-out tweens fly the leader out of the source slot and
 * back, and they skip that flight while SubPopupOpen is set.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using TMPro;
using LanviMex.Utils;

public class LeaderTrainingPopup : Popup {
	public HeroSquadSlot Hero;
	public GameObject Details;

	public tk2dSprite Logo;
	public TextMeshPro TrainingMessageText;
	public GameObject PreviousRankButton;
	public GameObject NextRankButton;

	public HeroSquadBonus CurrentBonus;
	public HeroSquadBonus NextBonus;
	public HeroSquadBonus MaxBonus;
	public GameObject CurrentAndNextBonusPanel;
	public GameObject MaxBonusPanel;

	public GameObject StartTrainingPanel;
	public AssetPrefab IngredientIcon;
	public TextMeshPro IngredientText;
	public LeaderCardSmall LevelRequirementIcon;
	public TextMeshPro LevelRequirementText;
	public TextMeshPro TrainingTimeText;
	public TextMeshPro[] CostTexts;
	public Transform[] CostIcons;
	/// <summary>
	/// Set only by RefreshLeaderStats when the start-training panel is shown, so while training or
	/// at max it keeps its last value.
	/// </summary>
	public int InstantTrainCost { get; private set; }

	/// <summary>
	/// True while the training progress sub-popup is open. The next PopInAnimation skips the leader
	/// flight and clears it.
	/// </summary>
	public bool SubPopupOpen { get; private set; }

	public TrainingStatus TrainingProgressDisplay;
	public TextMeshPro TrainingTimeRemainingText;
	public GameObject MaxTrainingMessage;

	public GameObject LeaderTrainingProgressPopupPrefab;
	public GameObject OutOfItemPopupPrefab;

	private Action<int> _onInstantTrain;
	private Action _onTrainingProgress;
	private Action _onCompleteTraining;
	private Action _onGetMore;

	/// <summary>
	/// Squad slot the leader animates from and back to. When null, the leader pops in at the origin
	/// at half scale.
	/// </summary>
	private HeroSquadSlot _sourceHero;
	
	private ServiceDeckCommanderData _commanderData;
	private ServiceHeroTrainingData _trainingData;
	private ServiceHeroTrainingCostData _trainingRequirements;
	/// <summary>
	/// Active training tasks from the manager, refreshed on every HERO_TRAINING_UPDATED broadcast.
	/// ShowTrainingProgressPopup reads only the first entry.
	/// </summary>
	private List<ServiceUserTaskData> _currentTraining;
	/// <summary>
	/// Rank shown in CurrentBonus, moved by NextLevel and PreviousLevel and reset to the real
	/// TrainingLevel by Init and UpdateLeader.
	/// </summary>
	private int _currentRank;
	private LeaderTrainingProgressPopup _leaderTrainingProgressPopup;
	private OutOfItemPopup _outOfItemPopup;

	/// <summary>
	/// Both sub-popups are loaded once and kept alive across hides, so they can be re-initialised
	/// each time they are shown. The listener added here is removed in OnDestroy.
	/// </summary>
	void Awake() {
		_leaderTrainingProgressPopup = Managers.Popup.Load<LeaderTrainingProgressPopup>(LeaderTrainingProgressPopupPrefab);
		_leaderTrainingProgressPopup.DontDestroyOnHide = true;

		_outOfItemPopup = Managers.Popup.Load<OutOfItemPopup>(OutOfItemPopupPrefab);
		_outOfItemPopup.DontDestroyOnHide = true;

		Messenger.AddListener("HERO_TRAINING_UPDATED", OnHeroTrainingUpdated);
	}

	void OnDestroy() {
		Messenger.RemoveListener("HERO_TRAINING_UPDATED", OnHeroTrainingUpdated);
	}

	/// <summary>
	/// Only refreshes the task list; the panels are not redrawn until UpdateLeader runs.
	/// </summary>
	private void OnHeroTrainingUpdated() {
		_currentTraining = Managers.HeroTraining.GetCurrentTrainingTasks();
	}

	/// <summary>
	/// _commanderData must be set before UpdateLeader, which looks the commander up again by its
	/// CardID. Returns this so callers can chain Show.
	/// </summary>
	public LeaderTrainingPopup Init(ServiceDeckCommanderData CommanderData, HeroSquadSlot SourceHero = null) {
		base.Init();
		_commanderData = CommanderData;
		_currentRank = _commanderData.TrainingLevel;
		_sourceHero = SourceHero;

		SubPopupOpen = false;

		Hero.Leader.SetOnClick(() => {
			StartCoroutine(Hero.Leader.ShowExpression(LeaderIsland.Expression.victory, 2));
		});

		_currentTraining = Managers.HeroTraining.GetCurrentTrainingTasks();
		UpdateLeader();

		PopAnimation = TPopAnimation.Custom;
		ShowSound = "UI/lanvimex_swipe";
		HideSound = "UI/lanvimex_swipe";

		// Details starts at x=8, the same off-screen point where PopOutAnimation leaves it, so
		// PopInAnimation slides it in from there.
		Details.transform.localPosition = new Vector3(8, 0, 0);
		Details.transform.localScale = Vector3.one;
		transform.localScale = Vector3.one;
		// Hidden unless a source slot exists. PopInAnimation activates it once it has been placed
		// over the source.
		Hero.Leader.gameObject.SetActive(_sourceHero != null);

		return this;
	}

	public void SetSourceHero(HeroSquadSlot SourceHero) {
		_sourceHero = SourceHero;
	}

	/// <summary>
	/// Every chain is inserted at time 0 of the flow, so the leader and Details animate in
	/// parallel.
	/// </summary>
	public override AbstractGoTween PopInAnimation() {
		StartCoroutine(Hero.Leader.ShowExpression(LeaderIsland.Expression.victory, 1f));
		var flow = new GoTweenFlow();
		flow.autoRemoveOnComplete = true;

		if(!SubPopupOpen) {
			Hero.TrainingLevel.gameObject.SetActive(false);
			Hero.SquadBonus.gameObject.SetActive(false);
			
			Go.killAllTweensWithTarget(Hero.Leader.transform);
			LeaderIsland sourceIsland = _sourceHero != null ? _sourceHero.Leader : null;
			if(sourceIsland != null) {
				sourceIsland.gameObject.SetActive(false);
				// Takes the source island's world x and y but the parent's z, so the leader sits
				// over the slot while staying on the popup's depth. Dividing the source lossyScale
				// by the parent localScale makes it look the same size, e.g. 0.6 / 1.2 gives a
				// local scale of 0.5.
				Hero.Leader.transform.position = new Vector3(sourceIsland.transform.position.x, sourceIsland.transform.position.y, Hero.Leader.transform.parent.position.z);
				Hero.Leader.transform.localScale = new Vector3(sourceIsland.transform.lossyScale.x / Hero.Leader.transform.parent.localScale.x, sourceIsland.transform.lossyScale.y / Hero.Leader.transform.parent.localScale.y, sourceIsland.transform.lossyScale.z / Hero.Leader.transform.parent.localScale.z);
			} else {
				Hero.Leader.transform.position = Vector3.zero;
				Hero.Leader.transform.localScale = Vector3.one * 0.5f;
			}
			Hero.Leader.gameObject.SetActive(true);
			var chain = new GoTweenChain();
			chain.autoRemoveOnComplete = true;
			// Overshoots to scale 1.1 over 0.15s, then settles at 1 over 0.1s, ending at the
			// popup's centre.
			chain.append(new GoTween(Hero.Leader.transform, 0.15f, new GoTweenConfig().scale(1.1f).localPosition(Vector3.zero).setEaseType(GoEaseType.BackOut)));
			chain.append(new GoTween(Hero.Leader.transform, 0.1f, new GoTweenConfig().scale(1).localPosition(Vector3.zero).setEaseType(GoEaseType.QuadOut)));
			flow.insert(0, chain);

			// The level and bonus badges hidden above are only shown again once the leader has
			// landed.
			chain.setOnCompleteHandler(delegate(AbstractGoTween a) {
				Hero.TrainingLevel.gameObject.SetActive(true);
				Hero.SquadBonus.gameObject.SetActive(true);
			});
		}
		// Cleared here so that the following show, after a sub-popup returns, plays the full
		// flight again.
		SubPopupOpen = false;
		
		Go.killAllTweensWithTarget(Details.transform);
		var chain2 = new GoTweenChain();
		chain2.autoRemoveOnComplete = true;
		// Details overshoots to x=-1, then settles at 0.
		chain2.append(new GoTween(Details.transform, 0.15f, new GoTweenConfig().localPosition(new Vector3(-1, 0, 0)).setEaseType(GoEaseType.BackOut)));
		chain2.append(new GoTween(Details.transform, 0.1f, new GoTweenConfig().localPosition(Vector3.zero).setEaseType(GoEaseType.QuadOut)));
		flow.insert(0, chain2);

		return flow;
	}

	/// <summary>
	/// Mirrors PopInAnimation. While a sub-popup is open, the leader stays put and only Details
	/// slides out.
	/// </summary>
	public override AbstractGoTween PopOutAnimation() {
		var flow = new GoTweenFlow();
		flow.autoRemoveOnComplete = true;

		if(!SubPopupOpen) {
			Hero.TrainingLevel.gameObject.SetActive(false);
			Hero.SquadBonus.gameObject.SetActive(false);

			Go.killAllTweensWithTarget(Hero.Leader.transform);
			var chain = new GoTweenChain();
			chain.autoRemoveOnComplete = true;

			LeaderIsland sourceIsland = _sourceHero != null ? _sourceHero.Leader : null;
			// The target is computed once, before the tween starts, with the same z and scale
			// rules as PopInAnimation.
			bool sourceNotNull = sourceIsland != null && sourceIsland.transform != null;
			Vector3 position = sourceNotNull ? new Vector3(sourceIsland.transform.position.x, sourceIsland.transform.position.y, Hero.Leader.transform.parent.position.z) : Vector3.zero;
			Vector3 scale = sourceNotNull ? new Vector3(sourceIsland.transform.lossyScale.x / Hero.Leader.transform.parent.localScale.x,
				sourceIsland.transform.lossyScale.y / Hero.Leader.transform.parent.localScale.y,
				sourceIsland.transform.lossyScale.z / Hero.Leader.transform.parent.localScale.z) : Vector3.one * 0.5f;
			// On landing, the source slot's island is shown again and this popup's copy is hidden,
			// so the two swap places.
			chain.setOnCompleteHandler(delegate(AbstractGoTween a) {
				if(sourceIsland != null) {
					sourceIsland.gameObject.SetActive(true);
				}
				Hero.Leader.gameObject.SetActive(false);
			});
			chain.append(new GoTween(Hero.Leader.transform, 0.1f, new GoTweenConfig().scale(1.1f).setEaseType(GoEaseType.QuadOut)));
			chain.append(new GoTween(Hero.Leader.transform, 0.15f, new GoTweenConfig().scale(scale).position(position).setEaseType(GoEaseType.BackIn)));
			flow.insert(0, chain);
		}

		Go.killAllTweensWithTarget(Details.transform);
		var chain2 = new GoTweenChain();
		chain2.autoRemoveOnComplete = true;
		chain2.append(new GoTween(Details.transform, 0.1f, new GoTweenConfig().localPosition(new Vector3(-1, 0, 0)).setEaseType(GoEaseType.QuadOut)));
		// Ends at x=8, the off-screen start point used by Init and PopInAnimation.
		chain2.append(new GoTween(Details.transform, 0.15f, new GoTweenConfig().localPosition(new Vector3(8, 0, 0)).setEaseType(GoEaseType.BackOut)));
		flow.insert(0, chain2);

		return flow;
	}

	/// <summary>
	/// The range is kept by UpdateBonusDisplay, which hides the rank buttons at the ends rather
	/// than clamping here.
	/// </summary>
	public void NextLevel() {
		_currentRank++;
		UpdateBonusDisplay();
	}

	public void PreviousLevel() {
		_currentRank--;
		UpdateBonusDisplay();
	}

	/// <summary>
	/// Checks in order: any training task at all blocks a new one, then the ingredient count, then
	/// the hero level. The level rule needs Level &gt;= TrainingLevel + 1, so TrainingLevel 2
	/// requires level 3.
	/// </summary>
	public void StartTraining() {
		if(_trainingRequirements == null) {
			return;
		}

		if(Managers.HeroTraining.GetCurrentTrainingTasks().Count > 0) {
			var msg = LocalizationUtil.LocalizeMessage("Finish the current training before new training can begin.", "Training Already in Progress Message");
			Managers.Popup.Message(msg);
			return;
		}

		ServiceItemData item = Managers.Items.GetItem(_trainingRequirements.IngredientID);
		int numIngrediants = Managers.Items.GetNumItem(_trainingRequirements.IngredientID);
		int requiredIngrediants = _trainingRequirements.IngredientQuantity;

		if(numIngrediants < requiredIngrediants) {
			var outOfItemMsg = LocalizationUtil.LocalizeMessage("Out of {x}, eh?", "Out of Item Message");
			outOfItemMsg = outOfItemMsg.Replace("{x}", item.NamePlural);
			var outOfItemMessage = LocalizationUtil.LocalizeMessage("Participate in the {x} to get more.", "Get More in the Challenge Message");
			outOfItemMessage = outOfItemMessage.Replace("{x}", Managers.Events.CurrentHeroSquadEvent.Name);
			// The get-more callback is run when the player acts on the out-of-item popup.
			_outOfItemPopup.Init(outOfItemMsg, outOfItemMessage, Managers.Events.CurrentHeroSquadEvent.CharacterAsset, delegate() {
				_onGetMore();
			});
			_outOfItemPopup.Show();
			return;
		}

		if(_commanderData.Level < _commanderData.TrainingLevel + 1) { 
			var msg = LocalizationUtil.LocalizeMessage("Before you can begin training, upgrade this hero to level " + "{x}" + " by earning Hero Tokens in the Arena.",
				"Need Higher Level Training Message");
			msg = msg.Replace("{x}", (_commanderData.TrainingLevel + 1).ToString());
			Managers.Popup.Message(msg);
			return;
		}

		// Touch is disabled during the request and re-enabled in the callback whatever the result.
		// Only on success are the panels redrawn and the update broadcast.
		IsTouchEnabled = false;
		Managers.HeroTraining.StartHeroTraining(_commanderData.CardID, delegate(GameServiceResponse response) {
			IsTouchEnabled = true;
			if(response.Response.Result) {
				_currentTraining = Managers.HeroTraining.GetCurrentTrainingTasks();
				UpdateLeader();
				Messenger.Broadcast("HERO_TRAINING_UPDATED");
			}
		});
	}

	/// <summary>
	/// With no tasks it does nothing. If the first task's end time has already passed by game time,
	/// it calls the completion callback instead of opening the sub-popup.
	/// </summary>
	public void ShowTrainingProgressPopup() {
		if(_currentTraining.Count == 0) {
			return;
		}

		ServiceDeckCommanderData commanderData = Managers.HeroTraining.GetCommander(_currentTraining[0].TaskID1);
		long endTime = _currentTraining[0].EndTime;
		long timeLeft = endTime - DorvaDex.AbstractManagers.GameTime.seconds;
		if(timeLeft > 0) {
			_leaderTrainingProgressPopup.Init(commanderData, _currentTraining[0], Hero);
			_leaderTrainingProgressPopup.setOnFinishNow(delegate(int taskIndex) {
				// Rushing needs hard currency at least equal to the sub-popup's FinishNowCost.
				// Otherwise the gem prompt path runs.
				if(Managers.Player.HardCurrency >= _leaderTrainingProgressPopup.FinishNowCost) {
					if(_sourceHero != null) {
						_leaderTrainingProgressPopup.SetSourceHero(_sourceHero);
					}
					_leaderTrainingProgressPopup.Hide();
					IsTouchEnabled = false;
					LoadingPopup loading = Managers.Popup.Loading(LocalizationUtil.LocalizeUI("Loading...", "Loading..."));
					Managers.HeroTraining.RushHeroTraining(taskIndex, delegate(GameServiceResponse response) {
						if(response.Response.Result) {
							// The broadcast and completion callback are deferred until the loading
							// popup has hidden. A failed rush just hides it.
							loading.setOnHide(delegate(Popup a) {
								Messenger.Broadcast("HERO_TRAINING_UPDATED");
								OnCompleteTraining();
							});
						}
						loading.Hide();

						if(_sourceHero != null) {
							_sourceHero.TrainingLevel.gameObject.SetActive(true);
							_sourceHero.SquadBonus.gameObject.SetActive(true);
						}

						IsTouchEnabled = true;
					});
				} else {
					//Not enough hard currency alert.
					string title = LocalizationUtil.getLocalizedString("Messages/Not Enough Gems", "Not Enough Gems");
					string msg = LocalizationUtil.getLocalizedString("Messages/Not Enough Gems Training Message", "Get more gems to finish this training.");
					string cta = LocalizationUtil.getLocalizedString("UI Text/Get Gems");
					CallToActionPopup popup = Managers.Popup.Load<CallToActionPopup>();
					popup.Init(title, msg, cta, null, "HardCurrencyIconLarge");
					// The shop opens only after the call-to-action popup has hidden.
					popup.setOnAction(delegate(CallToActionPopup x) {
						popup.setOnHide(delegate(Popup a) {
							Managers.Popup.Shop(2).Show();
						});
					});
					popup.Show();
					// The progress popup is hidden and handed to ShowOrQueue, so it can come back
					// after the gem prompt.
					_leaderTrainingProgressPopup.Hide();
					_leaderTrainingProgressPopup.ShowOrQueue();
				}
			});
			// When the sub-popup closes, the progress bar is refreshed and the source slot's
			// badges are shown again.
			_leaderTrainingProgressPopup.setOnHide(delegate(Popup a) {
				TrainingProgressDisplay.Refresh();
				if(_sourceHero != null) {
					_sourceHero.TrainingLevel.gameObject.SetActive(true);
					_sourceHero.SquadBonus.gameObject.SetActive(true);
				}
			});
			// Set before Show, so this popup's own animations skip the leader flight while the
			// sub-popup is up.
			SubPopupOpen = true;
			_leaderTrainingProgressPopup.Show();
		} else {
			OnCompleteTraining();
		}
	}

	public void setOnInstantTrain(Action<int> action) {
		_onInstantTrain = action;
	}

	/// <summary>
	/// Passes this hero's CardID. It does nothing if no callback was set.
	/// </summary>
	public void OnInstantTrain() {
		if(_onInstantTrain != null) {
			_onInstantTrain(_commanderData.CardID);
		}
	}

	public void setOnCompleteTraining(Action action) {
		_onCompleteTraining = action;
	}

	public void OnCompleteTraining() {
		if(_onCompleteTraining != null) {
			_onCompleteTraining();
		}
	}

	public void setOnGetMore(Action action) {
		_onGetMore = action;
	}

	/// <summary>
	/// Re-fetches the commander so TrainingLevel is current, then loads requirements for
	/// TrainingLevel + 1. Those can be null, which RefreshLeaderStats guards for time and cost.
	/// </summary>
	private void UpdateLeader() {
		_commanderData = Managers.HeroTraining.GetCommander(_commanderData.CardID);
		_trainingData = Managers.HeroTraining.GetBoostLevels(_commanderData.CardID);
		_trainingRequirements = Managers.HeroTraining.GetTrainingReqForLevel(_commanderData.TrainingLevel + 1);
		_currentRank = _commanderData.TrainingLevel;
		// Island index 0 is used when there is no source slot.
		Hero.Init(_commanderData, _sourceHero == null ? 0 : _sourceHero.Leader.island);
		// More than two bonuses raise the hero to y 0.95; otherwise it sits at 0.5.
		int offset = Hero.SquadBonus.NumBonuses > 2 ? 95 : 50;
		Hero.transform.localPosition = new Vector3(Hero.transform.localPosition.x, offset / 100f, Hero.transform.localPosition.z);
		RefreshLeaderStats();
		UpdateBonusDisplay();
	}

	private void RefreshLeaderStats() {
		// Both values fall back to 0 when there is no requirement for the next level.
		int timeRequired = _trainingRequirements != null ? _trainingRequirements.TimeRequired : 0;
		int trainingCost = _trainingRequirements != null ? _trainingRequirements.PremiumInstantTrainingCost : 0;

		//Figure out if this leader is currently in training.
		var isInTraining = false;
		// Only a task whose TaskID1 matches this hero's CardID marks it as training. The first
		// match also starts the progress display.
		foreach(ServiceUserTaskData task in _currentTraining) {
			if(task.TaskID1 == _commanderData.CardID) {
				isInTraining = true;
				TrainingProgressDisplay.Init(task, timeRequired);
				break;
			}
		}
		// The start panel needs the hero to be idle and below max. The max message and max bonus
		// panel need TrainingLevel to equal MaxLevel exactly.
		StartTrainingPanel.SetActive(!isInTraining && _commanderData.TrainingLevel < _commanderData.BaseCard.MaxLevel);
		TrainingProgressDisplay.gameObject.SetActive(isInTraining);
		MaxTrainingMessage.SetActive(_commanderData.TrainingLevel == _commanderData.BaseCard.MaxLevel);

		CurrentAndNextBonusPanel.SetActive(_commanderData.TrainingLevel < _commanderData.BaseCard.MaxLevel);
		MaxBonusPanel.SetActive(_commanderData.TrainingLevel == _commanderData.BaseCard.MaxLevel);

		//Leader info
		if(!isInTraining && _commanderData.TrainingLevel < _commanderData.BaseCard.MaxLevel) {
			ServiceItemData trainingItem = Managers.Items.GetItem(_trainingRequirements.IngredientID);
			if(trainingItem != null) {
				// Prefers the small prefab at scale 1. Otherwise it uses the large prefab, then
				// the default prefab, both at 0.4.
				ServiceAssetPrefabData assetPrefab = trainingItem.AssetPrefabSmall != null ? trainingItem.AssetPrefabSmall : (trainingItem.AssetPrefabLarge != null ? trainingItem.AssetPrefabLarge : trainingItem.AssetPrefab);
				float itemScale = trainingItem.AssetPrefabSmall != null ? 1 : 0.4f;
				// The scale is applied in the load callback, after the asset has arrived.
				IngredientIcon.SetCallback(delegate(GameObject go) {
					IngredientIcon.transform.localScale = Vector3.one * itemScale;
				});
				IngredientIcon.LoadAsset(assetPrefab);
			}

			int numIngrediants = Managers.Items.GetNumItem(_trainingRequirements.IngredientID);
			int requiredIngrediants = _trainingRequirements.IngredientQuantity;

			IngredientText.text = numIngrediants + "/" + requiredIngrediants;
			// Red while short, e.g. 3/5 is red and 5/5 is green.
			IngredientText.color = numIngrediants < requiredIngrediants ? Color.red : Color.green;

			LevelRequirementIcon.Init(Managers.Card.GetCardByID(_commanderData.CardID), _commanderData.Level);

			int levelRequirement = _commanderData.TrainingLevel + 1;
			LevelRequirementText.text = "" + levelRequirement;
			// Red until the hero's level reaches TrainingLevel + 1, matching the check in
			// StartTraining.
			LevelRequirementText.color = _commanderData.Level < levelRequirement ? Color.red : Color.green;

			//Cost
			InstantTrainCost = trainingCost;
			foreach(TextMeshPro t in CostTexts) {
				t.text = InstantTrainCost.ToString();
			}
			foreach(Transform t in CostIcons) {
				// A cost of 10 or more moves the icons left to x 1.15 to make room for the extra
				// digits. Single digits use 1.31.
				t.localPosition = new Vector3(InstantTrainCost < 10 ? 1.31f : 1.15f, t.localPosition.y, t.localPosition.z);
			}

			TrainingMessageText.text = LocalizationUtil.LocalizeMessage("Train for Better Bonuses!");
			TrainingMessageText.color = Color.white;
		} else {
			if(_commanderData.TrainingLevel == _commanderData.BaseCard.MaxLevel) { 
				TrainingMessageText.text = LocalizationUtil.LocalizeMessage("Max Bonus Achieved!");
				TrainingMessageText.color = Color.yellow;
			} else {
				TrainingMessageText.text = LocalizationUtil.LocalizeMessage("Training in Progress!");
				TrainingMessageText.color = Color.white;
			}
		}
		// Shown in every state. It reads 0 when there is no next-level requirement.
		ScreenUtil.ShowCountdown(TrainingTimeText, timeRequired, string.Empty, LocalizationUtil.LocalizeUI("Training Time:") + " ", false, false);
		Logo.SetSprite(Managers.Card.GetUnitTypeByID(Managers.Card.GetCardByID(_commanderData.CardID).Type).Logo);

		Hero.InTraining = isInTraining;
	}

	/// <summary>
	/// CurrentBonus shows _currentRank and NextBonus shows one rank higher. NextBonus's last flag
	/// is true only while viewing the real training level. MaxBonus always shows MaxLevel.
	/// </summary>
	private void UpdateBonusDisplay() {
		CurrentBonus.Init(_commanderData, _trainingData, _currentRank, false);
		NextBonus.Init(_commanderData, _trainingData, _currentRank + 1, (_currentRank == _commanderData.TrainingLevel));
		MaxBonus.Init(_commanderData, _trainingData, _commanderData.BaseCard.MaxLevel, true);
		PreviousRankButton.SetActive(_commanderData.TrainingLevel < _commanderData.BaseCard.MaxLevel && _currentRank > 0);
		// With MaxLevel 5, Next stays visible while _currentRank < 4, so NextBonus reaches at most
		// rank 5. Both buttons hide once the hero is maxed.
		NextRankButton.SetActive(_commanderData.TrainingLevel < _commanderData.BaseCard.MaxLevel && _currentRank < _commanderData.BaseCard.MaxLevel - 1);
	}
}
