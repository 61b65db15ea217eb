/*
 * Spins this object one full turn about z every 15 seconds, looping while it is active. It starts
 * hidden; Show starts the spin, and Hide stops its tweens and hides it.
 */
using UnityEngine;

public class RotatingRays : MonoBehaviour {

	
	private void Awake()
	{
		gameObject.SetActive(false);
	}

	public void Show()
	{
		gameObject.SetActive(true);
		rotateRays();
	}

	public void Hide()
	{
		Go.killAllTweensWithTarget(transform);
		
		gameObject.SetActive(false);
	}

	private void rotateRays()
	{
		Go.killAllTweensWithTarget(transform);

		GoTween rotateTween = new GoTween(transform,
									15.0f,
									new GoTweenConfig().localEulerAngles(new Vector3(0, 0, 360), false).onComplete((tween) =>
										{
											// Resetting to zero lets each new tween run from 0 to
											// 360 again.
											transform.localEulerAngles = new Vector3(0, 0, 0);
											if (gameObject.activeSelf)
											{
												rotateRays();
											}
										}));
		Go.addTween(rotateTween);

	}

}
