/*
 * Asks whether to resume an interrupted battle. Resume parses the previous battle data, sets the
 * last mission from it and opens the combat screen. Surrender forfeits the battle and goes home at
 * once; when the forfeit response carries rewards, the first one is shown in a reward popup.
 */
using UnityEngine;
using LanviMex;
using LanviMex.Utils;

public class ResumeBattlePopup : Popup 
{
	// Properties
	public tk2dUIItem ActionButton;
	public TMPro.TextMeshPro Title;
	public TMPro.TextMeshPro Message;
	public TMPro.TextMeshPro[] ActionTexts;
	public tk2dSlicedSprite Panel;
	public tk2dUILayout Frame;
	public tk2dUIItem CancelButton;
	public TMPro.TextMeshPro[] CancelTexts;
	
	public override Popup Init()
	{
		base.Init();

		this.Title.text = LocalizationUtil.LocalizeMessage("Resume Battle?");
		this.Message.text = LocalizationUtil.LocalizeMessage("Would you like to resume your last battle?", "Resume Confirm Message");
		foreach (TMPro.TextMeshPro text in this.ActionTexts) {
			text.text = LocalizationUtil.LocalizeUI("Resume");
		}
		foreach (TMPro.TextMeshPro text in this.CancelTexts) {
			text.text = LocalizationUtil.LocalizeUI("Surrender");
		}
		
		this.ActionButton.OnClick += OnAction;
		this.CancelButton.OnClick += OnCancel;
		
		this.CancelButton.gameObject.SetActive(true);
		
		return this;
	}

	public void OnAction() {
		// Parsing has to happen first, because the mission ID is read from the parsed data.
		Managers.Combat.ParsePreviousBattleData();
		Managers.Mission.LastMissionID = Managers.Combat.PrevBattleData.MissionID;
		Managers.Screen.NavigateTo(TScreen.Combat);
		Hide();
	}

	public void OnCancel() {
		Managers.Combat.ForfeitBattle(response => {
			if (response.BattleData.HasRewards) {
				var reward = response.BattleData.Rewards[0];
				RewardPopup popup = Managers.Popup.Load<RewardPopup>();
				popup.Init(reward, null, true, "UI/cardbabies_crate_open", LocalizationUtil.LocalizeUI("Battle Rewards"), true, true);
				popup.ShowOrQueue();
			}
		});
	 	// Navigation and Hide don't wait for the forfeit callback, so the reward popup is shown or
	 	// queued later, when the response arrives.
	 	Managers.Screen.NavigateTo(TScreen.Home);
		Hide();
	}
}
