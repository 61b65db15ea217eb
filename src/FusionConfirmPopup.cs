/*
 * Warns that fusing would take the deck below its minimum size, with buttons chosen by whether
 * library cards exist to refill it. Init sets which buttons are visible and the message text. The
 * fuse and autofill actions come from the setters and are skipped while unset.
 */
using System;
using LanviMex.Utils;
using TMPro;
using UnityEngine;

public class FusionConfirmPopup : Popup
{
	public GameObject  EditDeckButton;
	public GameObject  AutofillButton;
	public GameObject  FuseButton;
	public TextMeshPro Title;
	public TextMeshPro Message;

	private bool _hasLibraryCards;
	private bool _isInEditDeck;
	private Action _onFuse;
	private Action _onAutofill;

	public FusionConfirmPopup Init(bool hasLibraryCards)
	{
		base.Init();

		_hasLibraryCards = hasLibraryCards;
		// Read once in Init and used only to hide the edit-deck button when already on that
		// screen.
		_isInEditDeck = Managers.Screen.CurrentScreen == TScreen.EditDeck;

		// With library cards the player can edit or autofill; without them only fuse is offered.
		this.EditDeckButton.SetActive(_hasLibraryCards);
		this.AutofillButton.SetActive(_hasLibraryCards);
		this.FuseButton.SetActive(!_hasLibraryCards);

		if (_isInEditDeck)
		{
			this.EditDeckButton.SetActive(false);
			// With edit-deck hidden, autofill is centred by moving it to x=0 while keeping its y
			// and z.
			this.AutofillButton.transform.localPosition = new Vector3(0, AutofillButton.transform.localPosition.y, AutofillButton.transform.localPosition.z);
		}

		if (_hasLibraryCards)
		{
			string msg = LocalizationUtil.getLocalizedString("Messages/Fusing Deck Limit Message", "Fusing will bring you under the required minimum limit of {x} cards for your deck.");
			// "{x}" is replaced with the minimum deck size, so a minimum of 30 yields "...minimum
			// limit of 30 cards...".
			msg = msg.Replace("{x}", Managers.Deck.MinDeckCards.ToString());
			this.Message.text = msg;
		}
		else
		{
			string msg = LocalizationUtil.getLocalizedString("Messages/Fusing Library Limit Message", "Fusing will cause your deck to have less than {x} cards. We will replace it with a free common card.");
			msg = msg.Replace("{x}", Managers.Deck.MinDeckCards.ToString());
			this.Message.text = msg;
		}

		return this;
	}

	public void SetOnFuse(Action action)
	{
		_onFuse = action;
	}

	public void SetOnAutofill(Action action)
	{
		_onAutofill = action;
	}

	public void OnFuseClick()
	{
		if (_onFuse != null)
			_onFuse();
	}

	public void OnEditDeckClick()
	{
		Managers.Screen.NavigateTo(TScreen.EditDeck);
	}

	public void OnAutofillClick()
	{
		if (_onAutofill != null)
			_onAutofill();
	}
}
