/*
 * Reveals a card whose combo mastery level just rose. The card starts at the previous level and
 * flips from back to front, then pulses as its mastery ticks up. After that the title and
 * description appear and the popup hides itself.
 */
using UnityEngine;
using System.Collections;
using TMPro;
using LanviMex.Utils;

public class MasteryCompletePopup : Popup
{
	public TextMeshPro TitleText;
	public TextMeshPro DescriptionText;
	public Animator RevealAnimator;
	public PrefabProxy ComboCardProxy;

	private Vector3 _offset;

	public CardViewFull ComboCard { get; private set; }
	
	public MasteryCompletePopup Init(ServiceCardData cardData)
	{
		base.Init();
		
		if(ComboCard == null)
		{
			// The card prefab is loaded only once and reused by later Init calls.
			ComboCard = ComboCardProxy.LoadPrefab().GetComponent<CardViewFull>();
		}

		PopAnimation = TPopAnimation.None;
		ShowSound = "Research/cardbabies_discover_rarity_combo";
		HideSound = string.Empty;

		RevealAnimator.gameObject.SetActive(false);

		ComboCard.initialize(cardData, CardView.CardStatus.offScreen, 0);
		// Lowered by one so that ShowMastery can show the level going up.
		ComboCard.mastery--;

		_offset = new Vector3(3.7f, -1.1f, 0);

		TitleText.text = LocalizationUtil.LocalizeUI("Combo Mastery", null) + " " + LocalizationUtil.LocalizeUI("Level", null) + " " + cardData.MasteryLevel;

		TitleText.gameObject.SetActive(false);
		DescriptionText.gameObject.SetActive(false);

		return this;
	}

	public override void OnAfterShow()
	{
		base.OnAfterShow();

		IsTouchEnabled = false;
		StartCoroutine(ShowMastery());
	}

	/// <summary>
	/// Timeline from OnAfterShow: the popup slides in from the offset over 0.4 s and the card turns
	/// face up, mastery rises at 2.4 s, and the texts show at 4.4 s. At 5.4 s touch returns with
	/// PopSettle as the pop animation, and the popup hides at 8.4 s.
	/// </summary>
	IEnumerator ShowMastery()
	{
		transform.localPosition = _offset;
		Go.addTween(new GoTween(transform, 0.4f, new GoTweenConfig().localPosition(Vector3.zero, false).setEaseType(GoEaseType.BackIn)));

		RevealAnimator.gameObject.SetActive(true);

		ComboCard.showCardBack();
		ComboCard.CardBack.transform.localScale = new Vector3(ComboCard.CardBack.transform.localScale.x, ComboCard.CardBack.transform.localScale.y, -ComboCard.CardBack.transform.localScale.z);

		yield return new WaitForSeconds(0.4f);

		ComboCard.showCardFront();
		RevealAnimator.Play("Reveal");

		yield return new WaitForSeconds(2);

		ComboCard.mastery++;
		ComboCard.pulseCardField(CardView.CardField.mastery);

		yield return new WaitForSeconds(2);

		TitleText.gameObject.SetActive(true);
		DescriptionText.gameObject.SetActive(true);

		yield return new WaitForSeconds(1);

		PopAnimation = TPopAnimation.PopSettle;
		IsTouchEnabled = true;

		yield return new WaitForSeconds(3);
		Hide();
	}
}
