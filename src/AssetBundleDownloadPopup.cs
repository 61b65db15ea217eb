/*
 * Shows how much asset bundle data is pending and starts the download once the player dismisses
 * the prompt. PromptDownload resets state, shows the popup, polls the asset manager once a second
 * until a size is known, and then waits until OnHide sets promptAccepted and begins the bundle
 * download.
 */
using LanviMex.Utils;
using UnityEngine;
using System.Collections;

public class AssetBundleDownloadPopup : Popup {

	public TMPro.TextMeshPro DownloadLabel;

	long totalDownloadSize;
	bool promptAccepted;

	public IEnumerator PromptDownload() {

		DownloadLabel.text = LocalizationUtil.LocalizeUI("Calculating...");
		totalDownloadSize = 0;
		promptAccepted = false;
		this.Init ();
		this.Show ();
		yield return CalculateDownloadSize ();
		yield return WaitForPrompt ();
	}

	IEnumerator CalculateDownloadSize() {
		long sizeBytes;
		while (!Managers.Assets.TryGetTotalDownloadSize(out sizeBytes)) {
			yield return new WaitForSeconds(1);
		}
		// Two integer divisions by 1024 give whole megabytes, rounded down: 5,500,000 bytes shows
		// as 5.
		string downloadSizeString = string.Format(LocalizationUtil.LocalizeUI("{0}mb"), sizeBytes / 1024 / 1024);
		DownloadLabel.text = downloadSizeString;
	}

	public override void OnHide ()
    {
		promptAccepted = true;
		Managers.Assets.DownloadBundles ();
	}

	public IEnumerator WaitForPrompt() {
		while(!promptAccepted) {
			yield return null;
		}
	}
}
