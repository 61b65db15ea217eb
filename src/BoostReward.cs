/*
 * Shows the bonuses that a boost reward grants. Init fills the texts from the reward data and the
 * shown flags. RefreshDisplay then decides whether the gem bonus shows, and centres the reward row
 * on one visible bonus. It also toggles the fill. Start also calls RefreshDisplay, which does
 * nothing until Init has set the model.
 */
using UnityEngine;
using TMPro;
using LanviMex.Utils;
using LanviMex.Data;

public class BoostReward : MonoBehaviour
{
	public GameObject Fill;
	public Transform RewardContainer;
	public TextMeshPro CoinBonusText;
	public TextMeshPro TokenBonusText;
	public TextMeshPro StoneBonusText;
	public TextMeshPro GemBonusText;
	public TextMeshPro ArenaBonusText;
	public GameObject TokenBonus;
	public GameObject StoneBonus;
	public GameObject GemBonus;
	public GameObject ResearchBonus;
	public GameObject ArenaBonus;
	private ServiceBoostRewardData model;
	private bool showGemBonus;

	private void Start()
	{
		RefreshDisplay();
	}

	public void Init(ServiceBoostRewardData boostData, bool showFirstAdGemBonus = false, bool showResearchBonus = false, bool showArenaBonus = false)
	{
		model = boostData;
		// The gem bonus needs both the caller's flag and the config switch. RefreshDisplay later
		// also hides it once the daily ad has been viewed.
		showGemBonus = showFirstAdGemBonus && Managers.Player.ConfigData.DailyAdGemRewardEnabled;
		// Gold is a fraction shown as a whole percent, for example 0.25 becomes "+25%".
		float goldBonus = model.Gold * 100f;
		CoinBonusText.text = "+" + string.Format("{0:0}", goldBonus) + "%";
		// Token is stored as extra chance, so 0.5 shows as "x1.5".
		float tokenBonus = model.Token + 1;
		TokenBonusText.text = LocalizationUtil.getLocalizedString("UI Text/Chance") + " x" + string.Format("{0:0.0}", tokenBonus);
		if (model.Stones > 0)
		{
			StoneBonus.SetActive(true);
			float stoneBonus = model.Stones; 
			StoneBonusText.text = "+" + string.Format("{0:0.0}", stoneBonus) + "%";
		}
		else
		{
			StoneBonus.SetActive(false);
		}
		GemBonusText.text = Managers.Player.ConfigData.DailyAdGemReward + " " + LocalizationUtil.LocalizeUI("Gems");
		if (ResearchBonus != null)
		{
			ResearchBonus.SetActive(showResearchBonus);
		}
		if (ArenaBonus != null)
		{
			ArenaBonus.SetActive(showArenaBonus);
			// The arena multiplier is fixed here, so the text always reads "2x" followed by the
			// localized word.
			float arenaEnergyMultiplier = 2f;
			ArenaBonusText.text = string.Format("{0:0}", arenaEnergyMultiplier) + "x " + LocalizationUtil.LocalizeUI("Energy");
		}

		RefreshDisplay();
	}

	public void RefreshDisplay()
	{
		if (model == null)
			return;

		GemBonus.SetActive(showGemBonus && !Managers.Player.UserData.DailyAdViewed);
		
		bool showResearchBonus = ResearchBonus != null && ResearchBonus.activeSelf;
		bool showArenaBonus = ArenaBonus != null && ArenaBonus.activeSelf;
		// When several bonuses are active, priority goes research, gem, arena, stone, then token
		// as the fallback.
		GameObject visibleBonus = showResearchBonus ? ResearchBonus : (GemBonus.activeSelf ? GemBonus : (showArenaBonus ? ArenaBonus : (StoneBonus.activeSelf ? StoneBonus : TokenBonus)));
		// Moves the row left by half the chosen bonus's x. A bonus at x = 4 puts the container at
		// -2, which centres the span from 0 to that bonus.
		RewardContainer.localPosition = new Vector3(-visibleBonus.transform.localPosition.x * 0.5f, 0, 0);
		
		// The fill shows only while the player's boost level is below the reward's level and no
		// loot boost is running.
		Fill.SetActive(Managers.Player.BoostLevel < model.Level && !Managers.Player.UserData.LootBoostActive);
	}
}
