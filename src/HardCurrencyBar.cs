/*
 * Shows the player's hard currency and keeps it current by redrawing on each
 * "PLAYER_CURRENCY_UPDATED" message. A tap runs the callback set through SetOnTap, or opens the
 * shop popup if none is set.
 */
using LanviMex;
using LanviMex.Data;
using TMPro;
using UnityEngine;

public class HardCurrencyBar : MonoBehaviour 
{
	public TextMeshPro QuantityText;
	/// <summary>
	/// Passed to the shop popup as its tracking origin when no tap callback is set.
	/// </summary>
	public string originTracking;
	private System.Action _OnTap;

	private void Awake()
	{
		Messenger.AddListener("PLAYER_CURRENCY_UPDATED", updateCurrencyDisplay);
	}

    private void OnDestroy()
	{
		// Removes the listener added in Awake, so the message stops calling into a destroyed
		// object.
		Messenger.RemoveListener("PLAYER_CURRENCY_UPDATED", updateCurrencyDisplay);
	}

	private void Start()
	{
		// Draws the current value once, since the listener only fires on later changes.
		updateCurrencyDisplay();
	}

	public void SetOnTap(System.Action onTap)
	{
		_OnTap = onTap;
	}

	public void OnTap()
	{
		if (this._OnTap != null)
		{
            this._OnTap(); 
		}
		else
		{
			Managers.Popup.Shop(2, "gem_meter", originTracking).Show();
		}   
	}

	private void updateCurrencyDisplay()
	{
		QuantityText.text = Managers.Player.HardCurrency.ToString();
	}
}
