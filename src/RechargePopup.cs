/*
 * Confirms buying a refill with hard currency. The flag-taking Init computes the cost as the
 * per-unit refill price times the missing energy or stamina and passes it to the three-argument
 * Init. The four-argument Init accepts any message, button text, cost and action. OnRechargeClick
 * always hides the popup. The recharge action runs from the hide callback when the player can
 * afford it; otherwise a not-enough-gems popup follows, whose action leads to the shop.
 */
using System;
using LanviMex.Utils;
using UnityEngine;

public class RechargePopup : Popup
{
	#region Public Variables
	public TMPro.TextMeshPro MessageText;
	public TMPro.TextMeshPro CharacterText;
	public TMPro.TextMeshPro[] CostTexts;
	public TMPro.TextMeshPro[] ButtonTexts;
	public Transform[] CostIcons;
	public GameObject InventoryButton;
	#endregion
	
	#region Private Variables
	/// <summary>
	/// Compared against HardCurrency in OnRechargeClick.
	/// </summary>
	private int _cost;
	private string _energyName;
	/// <summary>
	/// Runs only after hiding, and only when the cost is affordable.
	/// </summary>
	private Action _rechargeAction;
	#endregion
	
	#region Init
	public RechargePopup Init(bool PVPEnergy = false)
	{ 
		string energyName = LocalizationUtil.getLocalizedString("UI Text/energy", "energy");
		// For example, a refill cost of 2 with max 50 and current 35 gives 2*15 = 30. A full bar
		// gives 0.
		int cost = Managers.Player.EnergyRefillCost * (Managers.Player.MaxEnergy - Managers.Player.Energy);
		
		if (PVPEnergy)
		{
			energyName = LocalizationUtil.getLocalizedString("UI Text/stamina", "stamina");
			cost = Managers.Player.StaminaRefillCost * (Managers.Player.MaxStamina - Managers.Player.Stamina);
			
			// The stamina path returns here; otherwise the energy values above are used.
			return Init(cost, energyName,
				delegate {
					Managers.Store.RechargeStamina();
				});
		}
		
		return Init(cost, energyName,
			delegate {
				Managers.Store.RechargeEnergy();
			});
	}
	
	public RechargePopup Init(string message, string buttonText, int cost, Action rechargeAction)
	{
		base.Init();
		
		_rechargeAction = rechargeAction;
		_cost = cost;
		
		MessageText.text = message;
		CharacterText.text = LocalizationUtil.getLocalizedString("Messages/Recharge Chacter Text", "[BZZZZZZZZZZZZZZZZZZZ]");
		// Only this overload hides the inventory button; the three-argument Init leaves it as set
		// in the scene.
		InventoryButton.SetActive(false);
		
		foreach (TMPro.TextMeshPro text in CostTexts)
		{
			text.text = _cost.ToString();
		}
		
		foreach (TMPro.TextMeshPro text in ButtonTexts)
		{
			text.text = buttonText;
		}
		
		foreach (Transform costIcon in CostIcons)
		{
			// The icon moves left as the number gains digits: 1.02 below 10, 0.84 below 100,
			// otherwise 0.72. A cost of 30 therefore uses 0.84.
			costIcon.localPosition = new Vector3(_cost < 10 ? 1.02f : (_cost < 100 ? 0.84f : 0.72f), costIcon.localPosition.y, costIcon.localPosition.z);
		}	
			
		return this;
	}
	
	public RechargePopup Init(int cost, string energyName, Action rechargeAction)
	{
		base.Init();
		
		_cost = cost;
		_energyName = energyName;
		
		string formattedMessage = LocalizationUtil.getLocalizedString("Messages/Recharge Message", "Recharge {x} using gems?");
		// The {x} placeholder receives the localized energy or stamina name.
		formattedMessage = formattedMessage.Replace ("{x}", _energyName);
		
		MessageText.text = formattedMessage;
		CharacterText.text = LocalizationUtil.getLocalizedString("Messages/Recharge Chacter Text", "[BZZZZZZZZZZZZZZZZZZZ]");
		
		foreach (TMPro.TextMeshPro text in CostTexts)
		{
			text.text = _cost.ToString();
		}
		
		foreach (TMPro.TextMeshPro text in ButtonTexts)
		{
			text.text = LocalizationUtil.LocalizeUI("Recharge");
		}
		
		foreach (Transform costIcon in CostIcons)
		{
			costIcon.localPosition = new Vector3(_cost < 10 ? 1.02f : (_cost < 100 ? 0.84f : 0.72f), costIcon.localPosition.y, costIcon.localPosition.z);
		}
		
		_rechargeAction = rechargeAction;
			
		return this;
	}
	#endregion
	
	#region Public Methods
	public void OnRechargeClick()
	{
		// The comparison uses >=, so an exact balance is enough.
		if (Managers.Player.HardCurrency >= _cost)
		{
			setOnHide(delegate(Popup a) {
				_rechargeAction();
			});
		}
		else
		{
			string title = LocalizationUtil.getLocalizedString("Messages/Not Enough Gems", "Not Enough Gems");
			string message = LocalizationUtil.getLocalizedString("Messages/Not Enough Gems Recharge Message", "Get more gems to recharge {x}.");
			message = message.Replace ("{x}", _energyName);
			
			string buttonText = LocalizationUtil.getLocalizedString("UI Text/Get Gems", string.Empty);
			
			// Create new confirm popup
			CallToActionPopup popup = Managers.Popup.Load<CallToActionPopup>();
			popup.Init(title, message, buttonText, null, "HardCurrencyIconLarge", false, false);
			// When the gems popup's action fires, its hide handler is replaced so the shop opens
			// after it closes.
			popup.setOnAction(delegate(CallToActionPopup x) { 
				// Update the onHide with the buying of hard currency.	
				popup.setOnHide(delegate(Popup a) { 
					Managers.Popup.Shop(2, "shop", "home_screen").Show();
				});
			});
			
			// The gems popup appears only after this one has hidden.
			setOnHide(delegate(Popup a) {
				popup.Show();
			});
		}
		
		// Runs on both branches and triggers whichever hide handler was set above.
		Hide();
	}
	#endregion
	
	#region Private Methods
	private void ShowInventoryPopup()
	{
		ItemsPopup inventoryPopup = Managers.Popup.Load<ItemsPopup>();
		inventoryPopup.Init();
		inventoryPopup.ShowNext();
		
		Hide();
	}
	#endregion
}
