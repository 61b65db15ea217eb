/*
 * Shows a message beside a loading wheel and opens without a pop animation.
 */
using UnityEngine;
using TMPro;

public class LoadingPopup : Popup
{
	public tk2dSprite LoadingWheel;
	public TextMeshPro Message;

	public LoadingPopup Init(string Message)
	{
		base.Init();

		PopAnimation = TPopAnimation.None;
		this.Message.text = Message;

		return this;
	}
}
