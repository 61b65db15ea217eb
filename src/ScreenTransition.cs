/*
 * Runs a cloud-and-overlay screen transition as two coroutines that callers yield on. Awake
 * remembers the overlay's authored color and hides everything. TransitionOut fades the overlay up
 * to that color while the clouds play "In"; TransitionIn reverses this and then deactivates both
 * objects.
 */
using System.Collections;
using UnityEngine;

public class ScreenTransition : MonoBehaviour
{
	public tk2dTiledSprite Overlay;

	public Animator CloudsAnimator;

	private Color overlayColor;

	private void Awake()
	{
		overlayColor = Overlay.color;
		Overlay.color = Color.clear;
		Overlay.gameObject.SetActive(false);
		CloudsAnimator.Play("OffScreen");
		CloudsAnimator.gameObject.SetActive(false);
	}

	public IEnumerator TransitionOut()
	{
		Overlay.gameObject.SetActive(true);
		Overlay.color = Color.clear;
		CloudsAnimator.gameObject.SetActive(true);
		CloudsAnimator.Play("In");
		Managers.Audio.PlaySound("UI/sfx_throwdown_cloud-transition_open");
		GoTween fade = new GoTween(Overlay, 0.25f, new GoTweenConfig().colorProp("color", overlayColor).setEaseType(GoEaseType.QuadInOut));
		GoTweenFlow fadeWithDelay = new GoTweenFlow();
		fadeWithDelay.autoRemoveOnComplete = true;
		fadeWithDelay.insert(0.1f, fade);
		fadeWithDelay.play();
		// The fade runs from 0.1s to 0.35s, and the coroutine returns after 0.6s.
		yield return new WaitForSeconds(0.6f);
	}

	public IEnumerator TransitionIn()
	{
		// An overlay that is already clear skips the animation, sound, fade and wait, and only has
		// its objects deactivated.
		if (Overlay.color != Color.clear)
		{
			CloudsAnimator.Play("Out");
			Managers.Audio.PlaySound("UI/sfx_throwdown_cloud-transition_close");
			GoTween fade = new GoTween(Overlay, 0.25f, new GoTweenConfig().colorProp("color", Color.clear).setEaseType(GoEaseType.QuadInOut));
			GoTweenFlow fadeWithDelay = new GoTweenFlow();
			fadeWithDelay.autoRemoveOnComplete = true;
			fadeWithDelay.insert(0.25f, fade);
			fadeWithDelay.play();
			yield return new WaitForSeconds(0.6f);
		}
		Overlay.gameObject.SetActive(false);
		CloudsAnimator.gameObject.SetActive(false);
	}
}
