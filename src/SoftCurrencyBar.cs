/*
 * Shows the player's soft currency, refreshing in Start and on each PLAYER_CURRENCY_UPDATED
 * message between Awake and OnDestroy.
 */
using TMPro;
using UnityEngine;

public class SoftCurrencyBar : MonoBehaviour
{
    public TextMeshPro QuantityText;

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
        updateCurrencyDisplay();
    }

    public void SetOnTap(System.Action onTap)
    {
        _OnTap = onTap;
    }

    public void OnTap()
    {
        // A tap action set through SetOnTap replaces the default, which opens the shop popup with
        // coin_meter and originSource.
        if (_OnTap != null)
        {
            _OnTap();
        }
        else
        {
            Managers.Popup.Shop(1, "coin_meter", originSource).Show();
        }
    }

    private void updateCurrencyDisplay()
    {
        QuantityText.text = Managers.Player.SoftCurrency.ToString();
    }
}
