/*
 * Runs a review prompt that starts on a star page and can switch to a forum or a rate page; each
 * exit button closes the popup and opens its destination. The PlayerPrefs counter num_review_shown
 * rises by one on each Init. Both exit callbacks set it to ReviewMaxCount + 100, well above the
 * configured maximum.
 */
using System.Collections;
using UnityEngine;

public class RateUs5StarPopup : Popup
{
	#region Public Variables
	public GameObject StarContent;
	public GameObject ForumContent;
	public GameObject RateContent;
	#endregion
	
	#region Init
	public RateUs5StarPopup Init()
	{
		base.Init();
		
		StarContent.SetActive(true);
		ForumContent.SetActive(false);
		RateContent.SetActive(false);
		
		// GetInt returns 0 for a missing key, so the first showing stores 1.
		int numShown = PlayerPrefs.GetInt("num_review_shown");
		PlayerPrefs.SetInt("num_review_shown", ++numShown);
		
		return this;
	}
	#endregion
	
	#region Public Method
	/// <summary>
	/// Must run through StartCoroutine. It disables touch, scales to 1.1 over 0.1 s, swaps panels
	/// at the peak, scales back to 1 over 0.1 s, then re-enables touch. SwitchToRate differs only
	/// in the panel it activates.
	/// </summary>
	public IEnumerator SwitchToForum()
	{
		IsTouchEnabled = false;
		Go.addTween(new GoTween(transform, 0.1f, new GoTweenConfig().scale(1.1f).setEaseType(GoEaseType.QuadOut)));
		
		yield return new WaitForSeconds(0.1f);
		
		StarContent.SetActive(false);
		ForumContent.SetActive(true);
		Go.addTween(new GoTween(transform, 0.1f, new GoTweenConfig().scale(1f).setEaseType(GoEaseType.QuadIn)));
		
		yield return new WaitForSeconds(0.1f);
		
		IsTouchEnabled = true;
	}
	
	public IEnumerator SwitchToRate()
	{
		IsTouchEnabled = false;
		Go.addTween(new GoTween(transform, 0.1f, new GoTweenConfig().scale(1.1f).setEaseType(GoEaseType.QuadOut)));
		
		yield return new WaitForSeconds(0.1f);
		
		StarContent.SetActive(false);
		RateContent.SetActive(true);
		Go.addTween(new GoTween(transform, 0.1f, new GoTweenConfig().scale(1f).setEaseType(GoEaseType.QuadIn)));
		
		yield return new WaitForSeconds(0.1f);
		
		IsTouchEnabled = true;
	}
	#endregion
	
	#region Callbacks
	/// <summary>
	/// Hides the popup, pushes the counter past the maximum, and opens the store review page.
	/// </summary>
	public void GoToRate()
		{
			Hide();
			
			// Update our preferences
			PlayerPrefs.SetInt("num_review_shown", Managers.Player.ConfigData.ReviewMaxCount + 100);
			
			// Open the Rate link
			EtceteraAndroid.openReviewPageInPlayStore(false);
	}
		
		public void GoToForum()
		{
			Hide();
			
			// Update our preferences
			PlayerPrefs.SetInt("num_review_shown", Managers.Player.ConfigData.ReviewMaxCount + 100);
			
			// A non-empty feedback link opens in a web view. Otherwise ReviewFeedbackToForum
			// chooses the forums window over the support window.
			if (Managers.Player.ConfigData.ReviewFeedbackLink != string.Empty) {
				EtceteraAndroid.showWebView(Managers.Player.ConfigData.ReviewFeedbackLink);
			} else if (Managers.Player.ConfigData.ReviewFeedbackToForum) {
				KongregateAPI.GetAPI().Mobile.OpenKongregateWindow("forums");
			} else {
				KongregateAPI.GetAPI().Mobile.OpenKongregateWindow("support");
			}
		}
	#endregion
}
