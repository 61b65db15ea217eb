/*
 * Tells the player an event needs a certain unit type or leader, showing that type's logo or the
 * leader card for the restriction ID. The action button either opens deck editing or closes this
 * popup and then opens hero selection. Init must run before OnEditDeckClick, which calls the
 * stored action without a null check.
 */
using System;
using LanviMex.Utils;
using TMPro;
using UnityEngine;

public class EventRequirementPopup : Popup
{
	public GameObject     EditDeckButton;
	public GameObject     CloseButton;
	public LeaderCard     LeaderImage;
	public tk2dSprite     IPImage;
	public TextMeshPro    Title;
	public TextMeshPro    Message;
	public TextMeshPro[]  ButtonTexts;

	private Action _OnEditDeckClick;

	public EventRequirementPopup Init(string message, int restrictionID, bool isIPRestriction, bool isDeckRequirement = false)
	{
		base.Init();

		// restrictionID is looked up as a unit type ID in this branch and as a card ID in the
		// other.
		if (isIPRestriction)
		{
			IPImage.gameObject.SetActive(true);
			LeaderImage.gameObject.SetActive(false);
			IPImage.SetSprite(Managers.Card.GetUnitTypeByID(restrictionID).Logo);
		}
		else
		{
			IPImage.gameObject.SetActive(false);
			LeaderImage.gameObject.SetActive(true);
			LeaderImage.Init(Managers.Card.GetCardByID(restrictionID), 1);
		}
		Message.text = message;

		if (isDeckRequirement)
		{
			foreach (TextMeshPro text in ButtonTexts)
			{
				text.text = LocalizationUtil.LocalizeUI("Edit Deck");
			}
			_OnEditDeckClick = () => { Managers.Screen.NavigateTo(TScreen.EditDeck); };
		}
		else
		{
			foreach (TextMeshPro text in ButtonTexts)
			{
				text.text = LocalizationUtil.LocalizeUI("Select Hero");
			}
			_OnEditDeckClick = () =>
			{
				// The hero picker is opened from the hide callback, so it appears only after this
				// popup has closed.
				this.setOnHide((a) => Managers.Popup.Load<LeaderSelectPopup>().Init().Show());
				this.Hide();
			};
		}

		return this;
	}

	public void OnEditDeckClick()
	{
		_OnEditDeckClick();
	}
}
