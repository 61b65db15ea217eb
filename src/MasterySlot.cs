/*
 * Drives the combo mastery pod. Refresh reads Managers.Combo and the player config to put the slot
 * in one of four MasteryStatus states, setting text, button sprite, progress bar and pod animation
 * to match. While a mastery runs, Update refreshes about once a second so the countdown and bar
 * advance. Messenger events re-check whether to trigger the combo mastery tutorial and, once a
 * screen has loaded, play a pending unlock animation. OpenDoor and CloseDoor play the reveal and
 * start animations and then report back through a callback.
 */
using UnityEngine;
using System.Collections;
using LanviMex.Utils;
using System;

public class MasterySlot : MonoBehaviour {
	/// <summary>
	/// A PlayerPrefs flag set to 1 when a mastery is running or the unlock animation plays. While
	/// it is 0, an unlocked slot still shows as locked.
	/// </summary>
	private const string MASTERY_UNLOCK_SHOWN_KEY = "feature_unlocked_combomastery";

    public Animator	PodAnimator;
	public TMPro.TextMeshPro StatusText;
	public GameObject Speedup;
	public TMPro.TextMeshPro TimeText;
	public GameObject LockContainer;
	public tk2dSprite StatusButton;
	public tk2dSprite ProgressFill;
	public tk2dSprite ProgressEdge;
	public tk2dUIMask ProgressMask;

	public float ProgressMinPosX = -0.92f;
	public float ProgressMaxPosX = 0.93f;
    public const int COMBO_MASTERY_TUTORIAL_ID = 950;

	private float masteryTimeRemaining = 0;
	private bool _showUnlock = false;
	private bool _shardsOwned;
	private float _timeSinceUpdate = 0f;
	
	public MasteryStatus Status { get; private set; }
	public System.Action<MasterySlot> OnClick { get; set; }

	public bool touchEnabled {
		get { return GetComponent<tk2dUIItem>().enabled; }
		set { GetComponent<tk2dUIItem>().enabled = value; }
	}

	public enum MasteryStatus {
		locked,
		empty,
		inProgress,
		complete
	}

	void Start () {
		// Both listeners added here are removed in OnDestroy.
		Messenger.AddListener("SCREEN_LOADED", OnScreenLoaded);
		Messenger.AddListener("ITEM_INVENTORY_UPDATED", CheckMastery);

		masteryTimeRemaining = 0;
		StartCoroutine(ShowMasteryTutorial());
		Refresh();
		if (Status == MasteryStatus.inProgress) {
			PodAnimator.Play ("MasteryInProgress");
		}
	}
	
	void OnDestroy () {
		Messenger.RemoveListener("SCREEN_LOADED", OnScreenLoaded);
		Messenger.RemoveListener("ITEM_INVENTORY_UPDATED", CheckMastery);
	}

	void OnScreenLoaded () {
		if(_showUnlock) StartCoroutine(showButtonUnlock());
	}

	void CheckMastery () {
		StartCoroutine(ShowMasteryTutorial());
	}

    IEnumerator ShowMasteryTutorial()
    {
		// While a popup is open, the check retries every half second as a fresh coroutine and ends
		// this one.
		if(Managers.Popup.popupIsOpen)
		{
			yield return new WaitForSeconds(0.5f);
			StartCoroutine(ShowMasteryTutorial());
			yield break;
		}

		// _shardsOwned is only ever set to true, so once a shard has been seen it stays true for
		// this slot's lifetime.
		foreach (var item in Managers.Items.UserItems) {
			if(item.IsMasteryShard && Managers.Items.GetNumItem(item.ItemID) > 0) {
				_shardsOwned = true;
				break;
			}
		}
		bool locked = (!Managers.Player.ConfigData.ComboMasteryEnabled || Managers.Player.Level < Managers.Player.ConfigData.FeatureLockLevel("combomastery"));

		// Unlike Refresh, this lock test ignores shards: the tutorial needs both the level
		// requirement and a shard in stock.
		if (!Managers.Tutorial.IsTutorialComplete(COMBO_MASTERY_TUTORIAL_ID) && !locked && _shardsOwned)
		{
			Managers.Tutorial.EventTriggered("triggerComboMasteryTutorial", null);
			Managers.Achievement.AutoShowCompleted = false;
		}
    }
	
	void Update () {
		if (Status == MasteryStatus.inProgress && masteryTimeRemaining > 0) {
			_timeSinceUpdate += Time.deltaTime;
			// Accumulates frame time and refreshes about once per second; any time past 1 s is
			// dropped.
			if (_timeSinceUpdate > 1f) {
				_timeSinceUpdate = 0f;
				Refresh();
			}
		}
	}
	
	public void Refresh () {
		if (Managers.Combo.IsMasteringCombo()) {
			masteryTimeRemaining = Managers.Combo.GetMasteryTimeLeft();
			// A running mastery marks the unlock as shown, so the locked look does not return
			// afterwards.
			PlayerPrefs.SetInt(MASTERY_UNLOCK_SHOWN_KEY, 1);
			
			if (masteryTimeRemaining == 0) {
				StatusText.gameObject.SetActive(true);
				StatusText.text = LocalizationUtil.getLocalizedString("UI Text/Research_Ready");
				
				Speedup.SetActive(false);
				
				StatusButton.SetSprite("Research_Menu_green_button");
				
				ProgressFill.gameObject.SetActive (false);
				ProgressEdge.gameObject.SetActive (false);
				
				Status = MasteryStatus.complete;
				PodAnimator.Play ("MasteryComplete");
			}
			else {
				StatusText.gameObject.SetActive(false);
				Speedup.SetActive(true);
				
				ScreenUtil.ShowCountdown(TimeText, Mathf.RoundToInt(masteryTimeRemaining));
				
				StatusButton.SetSprite("Research_Menu_grey_button");
				
				ProgressFill.gameObject.SetActive (true);
				
				ServiceComboCardData combo = Managers.Combo.GetMasteredCombo();
				// Progress uses the time for the next mastery level. With a duration of 3600 and
				// 900 remaining, progress is 0.75, and the mask moves to -0.92 + 1.85 * 0.75 =
				// 0.4675.
				float duration = Managers.Combo.GetMasteryTime(combo.MasteryLevel+1);
				float progress = (duration - masteryTimeRemaining) / duration;
				
				float progressWidth = ProgressMaxPosX - ProgressMinPosX;
				float posX = Mathf.Max(ProgressMinPosX + progressWidth * progress, ProgressMinPosX);
				
				// The edge sprite is hidden near both ends of the bar.
				ProgressEdge.gameObject.SetActive (progress > 0.05f && progress < 0.95f);
				
				ProgressMask.transform.localPosition = new Vector3(posX, ProgressMask.transform.localPosition.y, ProgressMask.transform.localPosition.z);
				ProgressEdge.transform.localPosition = new Vector3(posX, ProgressEdge.transform.localPosition.y, ProgressEdge.transform.localPosition.z);
				
				Status = MasteryStatus.inProgress;
			}
		}
		else {
			StatusText.gameObject.SetActive(true);
			Speedup.SetActive(false);
		
			// Owning shards unlocks the slot below the level requirement. Even so, the slot stays
			// locked until the unlock has been shown once; _showUnlock marks that case for
			// OnScreenLoaded.
			bool unlocked = (Managers.Player.ConfigData.ComboMasteryEnabled && (Managers.Player.Level >= Managers.Player.ConfigData.FeatureLockLevel("combomastery") || _shardsOwned));
			bool unlockShown = (PlayerPrefs.GetInt(MASTERY_UNLOCK_SHOWN_KEY, 0) > 0);
			
			if (!unlocked || !unlockShown) {
				StatusText.text = "";
				Speedup.SetActive(false);
				LockContainer.SetActive(true);
				StatusButton.SetSprite("Research_Menu_grey_button");
				
				ProgressFill.gameObject.SetActive (false);
				ProgressEdge.gameObject.SetActive (false);
				
				Status = MasteryStatus.locked;
				PodAnimator.Play ("Locked");
				_showUnlock = (unlocked && !unlockShown);
			}
			else {
				StatusText.text = LocalizationUtil.LocalizeUI("Combo Mastery");
				Speedup.SetActive(false);
				StatusButton.SetSprite("Research_Menu_blue_button");
		
				ProgressFill.gameObject.SetActive (false);
				ProgressEdge.gameObject.SetActive (false);
				
				Status = MasteryStatus.empty;
				PodAnimator.Play ("Empty");
			}
		}
	}
	
	public void OpenDoor (System.Action<MasterySlot> callback = null) {
		StartCoroutine (EndResearch (callback));
	}
	
	private IEnumerator EndResearch (System.Action<MasterySlot> callback = null) {
		PodAnimator.Play ("RevealCard");
		
		AnimatorStateInfo info;
		// The loop yields before reading the state and waits until the animator has left
		// RevealCard, then pauses 0.5 s before the callback.
		do {
			yield return null;
			info = PodAnimator.GetCurrentAnimatorStateInfo(0);
		}
		while (info.IsName ("Base.RevealCard"));
		
		yield return new WaitForSeconds (0.5f);
		
		if (callback != null) callback(this);
	}
	
	public void CloseDoor(System.Action<MasterySlot> callback = null) {
		StartCoroutine (StartResearch(callback));
	}
	
	private IEnumerator StartResearch(System.Action<MasterySlot> callback = null) {
		
		yield return new WaitForSeconds (0.5f);
		PodAnimator.Play ("StartMastery");
		
		AnimatorStateInfo info;
		do {
			yield return null;
			info = PodAnimator.GetCurrentAnimatorStateInfo(0);
		}
		while (info.IsName ("Base.StartMastery"));
		
		if (callback != null) callback(this);
	}
	
	private void OnClickHandler() {
		if (OnClick != null) OnClick(this);
	}

	
	private IEnumerator showButtonUnlock ()
	{
		// The flag is written first, so the unlock plays only once even if the screen loads again.
		// The Refresh 1.4 s later moves the slot to the empty state.
		PlayerPrefs.SetInt(MASTERY_UNLOCK_SHOWN_KEY, 1);

		Animator anim = LockContainer.transform.Find("FeatureLock").GetComponent<Animator>();
		anim.Play("Unlock");
		
		yield return new WaitForSeconds(1.4f);
		
		Refresh ();
	}
}
