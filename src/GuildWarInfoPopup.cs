/*
 * Shows a message and a link label with a clear background and no sounds; GoToForumPost logs the
 * stored URL and opens it in the browser.
 */
using LanviMex.Utils;
using UnityEngine;

public class GuildWarInfoPopup : Popup
{
	// Fields
	public tk2dSlicedSprite Frame;
	public TMPro.TextMeshPro Message;
	public TMPro.TextMeshPro LinkText;

	// Methods
	public GuildWarInfoPopup Init(string msg, string linkText, string linkURL)
	{
		this.Init();
		this.Background = Color.clear;
		base.ShowSound = string.Empty;
		base.HideSound = string.Empty;
		this.Message.text = msg;
		this.LinkText.text = linkText;
		this._linkURL = linkURL;
		return this;
	}

	public void GoToForumPost()
	{
		Debug.Log("Go to forum post: " + this._linkURL);
		PlatformUtil.OpenWebLinkInBrowser(this._linkURL);
	}

		// Fields
		private string _linkURL;
}
