/*
 * Shows a message with an optional character asset and runs a caller-supplied action when the
 * player clicks.
 */
using LanviMex.Data;
using UnityEngine;

public class OutOfItemPopup : Popup
{
	public TMPro.TextMeshPro CharacterText;
	public TMPro.TextMeshPro MessageText;
	public AssetPrefab CharacterAsset;

	private System.Action _onClick;

	public OutOfItemPopup Init(string dialog, string msg, ServiceAssetPrefabData characterAssetData, System.Action onClick)
	{
		base.Init();

		// Init objects
		MessageText.text = msg;
		CharacterText.text = dialog;
		if(characterAssetData != null)
		{
			CharacterAsset.LoadAsset(characterAssetData);
		}

		// Assign callback
		_onClick = onClick;

		// Return popup
		return this;
	}

	/// <summary>
	/// Hides the popup before running the callback; Init must have supplied a non-null action.
	/// </summary>
	public void OnClick()
	{
		// Close popup
		Hide();
		// Invoke callback
		_onClick();
	}
}
