/*
 * Hosts the shop as a persistent ShopPopup whose closing sends the player back to the home screen.
 * Start registers messages, decides once whether to announce new mastery items, and wires the
 * popup's hooks. OnScreenInitialized then runs StartRoutine, which shows the popup and broadcasts
 * SCENE_READY. Each time the popup shows it checks for finished achievements; if there are any, it
 * hides the shop, shows them, then shows the shop again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LanviMex.Utils;

public class ShopSceneController : MonoBehaviour
{
	public Transform Background;
	public Animator IslandAnimator;
	public Transform UIContainer;
	
	public ShopPopup ShopPopup;
	public GameObject SaleItemPopupPrefab;
	
	/// <summary>
	/// Computed once in Start: true only when the player's level has reached the mastery unlock
	/// level, the seen flag in PlayerPrefs is still 0, and mastery is enabled in config.
	/// </summary>
	private bool showMasteryUnlockedMessage;

	public bool touchEnabled
	{
		get 
		{ 
			return Managers.Screen.TouchEnabled; 
		}
		set 
		{ 
			Managers.Screen.TouchEnabled = value; 
		}
	}
	
	// Use this for initialization	
	void Start()
	{
		Messenger.AddListener("SCREEN_TRANSITION_IN", ScreenTransitionIn);
		Messenger.AddListener("SCREEN_TRANSITION_OUT", ScreenTransitionOut);
		Messenger.AddListener("SCREEN_INITIALIZED", OnScreenInitialized);
		Messenger.AddListener("SCREEN_LOADED", OnScreenLoaded);
		Messenger.AddListener("BACK_BUTTON_PRESSED", GoBack);
		Messenger.AddListener("TUTORIAL_DEACTIVATED", EndTutorial);

		// Show message that the mastery shop tab was unlocked
		showMasteryUnlockedMessage = (Managers.Player.Level >= Managers.Player.ConfigData.FeatureLockLevel("combomastery")) && PlayerPrefs.GetInt("ShopMasteryTabSeen", 0) == 0 && Managers.Player.ConfigData.ComboMasteryEnabled;
		
		ShopPopup.DontDestroyOnHide = true;
		// CanClose stays false until the after-show hook sets it, so the popup cannot be closed
		// mid-animation.
		ShopPopup.CanClose = false;
		Managers.Popup.Add<ShopPopup>(ShopPopup.gameObject);
		// Opens on tab index 4 when the mastery announcement is due, otherwise on tab 0.
		ShopPopup.Init(showMasteryUnlockedMessage ? 4 : 0, "shop", "home_screen", true);
		// Closing resets CanClose and goes home only when no other popup is queued, so handing off
		// to a queued popup keeps the scene.
		ShopPopup.setOnBeforeHide((Popup a) => {
			ShopPopup.CanClose = false;
			if (Managers.Popup.queueIsEmpty)
			{
				GoBack();
			}
		});
		ShopPopup.setOnHide((Popup a) => {
			// The UI container's depth changes with the popup: -21 while it shows and -10 after it
			// hides.
			UIContainer.localPosition = new Vector3(0, 0, -10);
		});
		ShopPopup.setOnShow((Popup a) => {
			UIContainer.localPosition = new Vector3(0, 0, -21);
			StartCoroutine(ShowCompletedQuests());
		});
		ShopPopup.setOnAfterShow((Popup a) => {
			ShopPopup.CanClose = true;
		});
		
		Background.localScale = Vector3.one * 0.8f;
		
		KongregateAPI kongAPI = KongregateAPI.GetAPI();
		if(kongAPI != null && kongAPI.IsReady())
		{
			kongAPI.Analytics.AddEvent("swrve.store_open", new Dictionary<string, object>());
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
	}

	private void OnScreenInitialized()
	{
		StartCoroutine(StartRoutine());
	}

	private void OnScreenLoaded()
	{
		// Achievement auto-show is switched off here and not switched back on by this class.
		Managers.Achievement.AutoShowCompleted = false;
	}

	private IEnumerator StartRoutine()
	{
		touchEnabled = false;

		// A 0.3 s pause with input blocked before anything appears.
		yield return new WaitForSeconds(0.3f);
		
		// Show message that the mastery shop tab was unlocked
		if (showMasteryUnlockedMessage)
		{
			// The seen flag is saved before the message shows, so the announcement appears at most
			// once.
			PlayerPrefs.SetInt("ShopMasteryTabSeen", 1);
			string message = LocalizationUtil.LocalizeMessage("New items for Combo Mastery are now available in the shop!", "Combo Mastery Shop Tab Unlock Message");
			Managers.Popup.Message(message, null, delegate(Popup a)
			{
				ShopPopup.Show();
				touchEnabled = true;
				Messenger.Broadcast("SCENE_READY");
			});
		}
		else
		{
			ShopPopup.Show();
			touchEnabled = true;
			Messenger.Broadcast("SCENE_READY");
		}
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
		
		yield return new WaitForSeconds(0.6f);
	}
	
	private IEnumerator TransitionOutAnimation()
	{
		IslandAnimator.Play("Out");
		
		// Instead of scaling the background, the out transition lets the popup leave the screen.
		ShopPopup.NavigateAway();
		
		yield return new WaitForSeconds(0.6f);
	}
		
	public void GoBack()
	{
		Managers.Screen.NavigateTo(TScreen.Home);
	}
	
	private void EndTutorial()
	{
		StartCoroutine(ShowCompletedQuests(true));
	}

	/// <summary>
	/// Runs only when tutorial 401 is complete and at least one achievement is finished. From a
	/// normal show it first moves the popup up by 100 and waits 0.2 s. Because the re-show at the
	/// end fires the show hook again, this check repeats and only ends once no finished
	/// achievements remain.
	/// </summary>
	private IEnumerator ShowCompletedQuests(bool showAfterTutorial = false)
	{
		if (Managers.Tutorial.IsTutorialComplete(401) && Managers.Achievement.GetFinishedAchievements().Count > 0)
		{
			touchEnabled = false;

			// If calling from a store transaction, no need to do these
			if (!showAfterTutorial)
			{
				ShopPopup.transform.localPosition = new Vector3(0, 100, 0);
				yield return new WaitForSeconds(0.2f);
			}

			// Kill shop popup to show quests
			ShopPopup.setOnBeforeHide((Popup a) => {
				return;
			});
			ShopPopup.Hide();
			ShopPopup.setOnBeforeHide((Popup a) => {
				if (Managers.Popup.queueIsEmpty)
				{
					GoBack();
				}
			});
			
			// Waits for every completed achievement to be shown before the shop returns to its
			// place.
			yield return StartCoroutine(Managers.Achievement.ShowCompletedAchievements());
			
			ShopPopup.transform.localPosition = Vector3.zero;
			ShopPopup.Show();
			touchEnabled = true;
		}
		else
		{
			yield return null;
		}
	}
}
