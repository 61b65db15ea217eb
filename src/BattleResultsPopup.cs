/*
 * Runs the post-battle UI as coroutines. Show opens a victory or defeat popup and, when there are
 * rewards, chains a reward popup after it. It waits until the last popup in that chain hides, then
 * updates a win counter in PlayerPrefs and, after wins, achievement and leaderboard records.
 * PromptAdCrate separately offers the first ad crate among the rewards and waits for its claim.
 */
using System.Collections;
using System.Linq;
using LanviMex.Data;
using LanviMex.Utils;
using UnityEngine;

public static class BattleResultsPopup {

    public static IEnumerator Show(ServiceCombatData combatData) {

        // Only the first reward entry is used; with none, a new empty ServiceRewardData lets the
        // checks below run the same way.
        ServiceRewardData rewards = combatData.HasRewards ? combatData.Rewards [0] : new ServiceRewardData();
        var resultPopup = default(Popup);

        if (combatData.IsWinner) {
            Managers.Tutorial.EventTriggered ("combatComplete", combatData.MissionID.ToString());

            VictoryPopup victoryPopup = Managers.Popup.Load<VictoryPopup>();
            victoryPopup.Init(rewards);
            resultPopup = victoryPopup;

            // The session counter COMBAT_WON starts at 1 on the first win of a session.
            int victories = (Managers.Player.SessionEventExists ("COMBAT_WON")) ? (int)Managers.Player.SessionEventGet ("COMBAT_WON") : 0;
            Managers.Player.SessionEventAdd ("COMBAT_WON", victories + 1);
        }
        else {
            DefeatPopup defeatPopup = Managers.Popup.Load<DefeatPopup>();
            defeatPopup.Init(rewards, true);
            resultPopup = defeatPopup;
        }
        resultPopup.Show();
			
		bool isDone = false;
        if (!rewards.IsEmpty(true)) {
			var rewardsPopup = Managers.Popup.Load<RewardPopup>().Init(rewards, null, true, "UI/cardbabies_crate_open", LocalizationUtil.LocalizeUI("Battle Rewards"), true, true);

			rewardsPopup.isPostBattleFlow = true;
			rewardsPopup.setOnHide(x => { isDone = true; });
 
            // Chain: the result popup's hide shows the rewards, and the rewards popup's hide ends
            // the wait. Default music resumes only on the no-reward path.
            resultPopup.setOnHide(p => rewardsPopup.Show());
        }
        else {
            resultPopup.setOnHide(x => { Managers.Audio.PlayDefaultMusic(); isDone = true; });
        }

        while (!isDone) {
            yield return null;
        }

        if (combatData.IsWinner) {
			// This counts consecutive wins, since any defeat resets it to 0; GetInt returns 0 for
			// a missing key.
			var review_wins = PlayerPrefs.GetInt ("review_wins");
			PlayerPrefs.SetInt ("review_wins", review_wins+1);
					
			if (combatData.MissionExists) {
				Managers.Achievement.recordChapterComplete(Managers.Mission.CompleteCampaignCount);
				Managers.Achievement.recordPveLeaderboard(Managers.Player.UserData.PvEWins);
			}
			else if (combatData.IsArenaBattle) {
				Managers.Achievement.recordPvPRank(Managers.Player.ArenaLevel);
				Managers.Achievement.recordPvPRankLeaderboard();
				Managers.Achievement.recordPvpLeaderboard(Managers.Player.ArenaWins);
			}
		}
		else {
			PlayerPrefs.SetInt ("review_wins", 0);			
		}
	}

	public static IEnumerator PromptAdCrate(ServiceCombatData combatData) {

		ServiceRewardData rewards = combatData.HasRewards ? combatData.Rewards [0] : new ServiceRewardData ();

		// Reward items are mapped to item data, unknown ids are dropped, and the first ad crate is
		// taken; with none, the coroutine ends without showing anything.
		ServiceItemData item = rewards.Items.Select (reward => Managers.Items.GetItem (reward.ItemID)).Where (reward=>reward!=null).Where (reward => reward.IsAdCrate).FirstOrDefault ();

		if (item != null) {
			var popup = Managers.Popup.Load<AdCratePopup>().Init(item);
			popup.Show ();
			yield return popup.WaitForRewards ();
		}
	}
}
