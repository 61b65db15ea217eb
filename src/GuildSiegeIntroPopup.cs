/*
 * Intro popup whose steps sit on a strip moved by tutorial actions: "advanceSiegeIntro" slides the
 * strip one step and "hideSiegeIntro" closes the popup.
 */
using LanviMex.Data;
using UnityEngine;

public class GuildSiegeIntroPopup : Popup {
	public GameObject StepScroller;
	int _stepIndex;

	void Awake() {
		Messenger<TutorialAction>.AddListener("TUTORIAL_ACTION", OnTutorialAction);
	}

	void OnDestroy() {
		Messenger<TutorialAction>.RemoveListener("TUTORIAL_ACTION", OnTutorialAction);
	}

	public override Popup Init() {
		base.Init();

		_stepIndex = 0;

		// Shifts the strip right by half the unused screen width; for example, it moves 1 unit
		// when the max width exceeds the current width by 2.
		StepScroller.transform.localPosition += new Vector3(Mathf.Max(Managers.Screen.MaxScreenWidth - Managers.Screen.ScreenWidth, 0f) * (0.5f), 0f, 0f);

		return this;
	}

	void OnTutorialAction(TutorialAction action) {
		switch(action.Name) {
			case "advanceSiegeIntro":
				GoTweenChain chain = new GoTweenChain();
				// Relative moves overshoot 5.5 units left, then come back 0.5, for a net move of 5
				// units per step.
				chain.append(new GoTween(StepScroller.transform, 0.15f, new GoTweenConfig().localPosition(new Vector3(-5.5f, 0f, 0.0f), true).setEaseType(GoEaseType.QuadIn)));
				chain.append(new GoTween(StepScroller.transform, 0.1f, new GoTweenConfig().localPosition(new Vector3(0.5f, 0f, 0.0f), true).setEaseType(GoEaseType.QuadOut)));
				chain.play();
				break;
			case "hideSiegeIntro":
				Hide();
				break;
		}
	}
}
