/*
 * Shows the player's count of the configured meta currency item and updates it on each
 * PLAYER_CURRENCY_UPDATED message. With no currency ID configured, Start hides the whole bar. A
 * tap runs the SetOnTap callback if one is set, otherwise it opens the shop.
 */
using UnityEngine;
using System;
using LanviMex.Utils;

public class MetaCurrencyBar : MonoBehaviour
{
	public GameObject	Contents;
	public TMPro.TextMeshPro QuantityText;
	public string originSource;
	private System.Action _OnTap;
	
	private void Awake()
	{
		Messenger.AddListener("PLAYER_CURRENCY_UPDATED", updateCurrencyDisplay);
	}
	
	private void OnDestroy()
	{
		Messenger.RemoveListener("PLAYER_CURRENCY_UPDATED", updateCurrencyDisplay);
	}
	
	private void Start()
	{
		if (Managers.Player.ConfigData.MetaCurrencyID <= 0)
		{
			gameObject.SetActive (false);
			return;
		}
		
		updateCurrencyDisplay();
	}
	
	// Callback for custom on-tap behavior, which overrides default behavior.
	public void SetOnTap(System.Action onTap)
	{
		_OnTap = onTap;
	}

	public void OnTap ()
	{
		if (_OnTap != null) 
			_OnTap ();
		else
			Managers.Popup.Shop (1, "coin_meter", originSource).Show ();
	}

	private void updateCurrencyDisplay()
	{
		int quantity = Managers.Items.GetNumItem(Managers.Player.ConfigData.MetaCurrencyID);
		// Once the player holds any of the currency or reaches level 3, the ShowMetaCurrency pref
		// latches to 1. Nothing here clears it, so the contents stay visible afterwards.
		if (quantity > 0 || Managers.Player.Level >= 3) {
			PlayerPrefs.SetInt ("ShowMetaCurrency", 1);
		}
		
		Contents.SetActive (Managers.Player.ConfigData.MetaCurrencyID > 0 && PlayerPrefs.GetInt ("ShowMetaCurrency", 0) == 1);
		QuantityText.text = quantity.ToString();
	}
}
