/*
 * Shows the lost-connection screen. On wake it tears down the game's managers, and the retry
 * button appears only after the MANAGERS_SHUTDOWN broadcast. Retry requests the server URL and
 * restarts the game on success; otherwise the button returns.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using LanviMex.Utils;

public class ConnectionLostSceneController : MonoBehaviour {
	public TextMeshPro MessageText;
	public TextMeshPro RetryText;
	public GameObject RetryButton;
	public TextMeshPro[] RetryButtonTexts;
//METHODS

	private void Awake () {
		RetryButton.SetActive(false);
		RetryText.gameObject.SetActive(false);
		Messenger.AddListener("MANAGERS_SHUTDOWN", new Callback(ShowRetryButton));

		Go.killAllTweens();

		// If no object carries the Managers tag, an error is logged and nothing is destroyed.
		GameObject managers = GameObject.FindGameObjectWithTag("Managers");
		if (managers == null)
		{
			Debug.LogError("Managers object not found");
		}
		else
		{
			Managers m = managers.GetComponent<Managers>();
			m.DestroyAllManagers();
		}
		tk2dUIManager.Instance.InputEnabled = true;
	}

	private void ShowRetryButton()
	{
		RetryButton.SetActive(true);
	}

	// Use this for initialization
	void Start () {
		// Shows reconnect wording when the managers report ready, and connect wording otherwise.
		if (DorvaDex.AbstractManagers.IsReady)
		{
			MessageText.text = LocalizationUtil.LocalizeMessage("Oops... Server Connection Lost", "Server Connection Lost");
			RetryText.text = LocalizationUtil.LocalizeUI("Reconnecting...", "Reconnecting");
			foreach (TextMeshPro tm in RetryButtonTexts)
			{
				tm.text = LocalizationUtil.LocalizeUI("Reconnect", null);
			}
		}
		else
		{
			MessageText.text = LocalizationUtil.LocalizeMessage("Oops... No Server Connection", "No Server Connection");
			RetryText.text = LocalizationUtil.LocalizeUI("Connecting...", "Connecting");
			foreach (TextMeshPro tm in RetryButtonTexts)
			{
				tm.text = LocalizationUtil.LocalizeUI("Connect", null);
			}
		}
	}

	void OnDestroy ()
	{
		Messenger.RemoveListener("MANAGERS_SHUTDOWN", new Callback(ShowRetryButton));
	}

	public void OnRetry () {
		StartCoroutine(ConnectRoutine());
	}

	IEnumerator ConnectRoutine ()
	{
		RetryButton.SetActive(false);
		RetryText.gameObject.SetActive(true);
		// Waits one frame so the connecting text is drawn before the request starts.
		yield return null;

		WWW www = new WWW(AppInfo.SynapseServerUrl);
		yield return www;

		// Success needs network reachability, no request error and at least one downloaded byte.
		if (Application.internetReachability != NetworkReachability.NotReachable && string.IsNullOrEmpty(www.error) && www.bytesDownloaded > 0) {
			RetryText.text = LocalizationUtil.LocalizeUI("Connected", null) + "!";
			Startup.RestartGame();
		}
		else {
			RetryButton.SetActive(true);
			RetryText.gameObject.SetActive(false);
		}
	}
}
