/*
 * Plays the unlock sequence for a newly unlocked leader: the island starts locked, and Spine
 * animation events remove the lock and unlock it. After the animation a continue button appears,
 * and the popup hides itself two seconds later.
 */
using UnityEngine;
using System.Collections;
using LanviMex.Data;
using TMPro;
using LanviMex.Utils;
using Spine;
using Spine.Unity;

public class LeaderUnlockPopup : Popup
{
	public TextMeshPro Title;
	public GameObject ContinueButton;
	public LeaderIsland Island;
	public GameObject Lock;
	public SkeletonAnimation UnlockAnimation;

	public LeaderUnlockPopup Init(Card c, int l)
	{
		base.Init();

		ShowSound = string.Empty;
		HideSound = string.Empty;

		string title = LocalizationUtil.LocalizeMessage("You Unlocked {x}!", "Leader Unlocked Message");
		// The localized message carries a {x} placeholder, which is replaced with the card's name.
		title = title.Replace("{x}", c.Name);

		Title.text = title;

		Island.Init(c, l);
		Island.IsLocked = true;

		// Events from the unlock animation drive the lock and the island through HandleSpineEvent.
		UnlockAnimation.state.Event += HandleSpineEvent;

		return this;
	}
	
	public override void OnShow()
	{
		base.OnShow();

		ContinueButton.SetActive(false);

		StartCoroutine(ShowRoutine());
	}

	public IEnumerator ShowRoutine()
	{
		StartCoroutine(Managers.Audio.PlaySoundWithDelay("PvP/sfx_throwdown_hero-unlock", false, 0.52f));
		yield return StartCoroutine(ScreenUtil.Play(UnlockAnimation, "Fanfare or Alert around the Leader Unlock Moment"));

		ContinueButton.SetActive(true);
		yield return new WaitForSeconds(2);
		Hide();
	}

	private void HandleSpineEvent (Spine.AnimationState state, int trackIndex, Spine.Event e)
	{
		switch(e.Data.Name)
		{
			case "Lock Explosion":
				Lock.SetActive(false);
				break;
			case "Lightning_Beam":
				Island.IsLocked = false;
				StartCoroutine(Island.ShowExpression(LeaderIsland.Expression.victory, 2f));
				break;
		}
	}
}
